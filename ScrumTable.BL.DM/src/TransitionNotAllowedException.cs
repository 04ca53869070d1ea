using System;
using ScrumTable.BL.DM.Properties;

namespace ScrumTable.BL.DM.DataManagement
{
    /// <summary>Indicates a state change that is not allowed by the valid transition definition of the ScrumItemType of the currently treated ScrumItem instance.
    /// The message contains the previous and the new state.</summary>
	public class TransitionNotAllowedException : ArgumentNullException
	{
		/// <summary>
		/// The message is built from the workflow name and both states. The class derives from
		/// ArgumentNullException, so catch blocks for that type also catch it.
		/// </summary>
		public TransitionNotAllowedException(string workflowName, ScrumState currentState, ScrumState newState)
			: base(null, String.Format(Resources.ExcTsnNotAllowed, workflowName, currentState, newState))
		{ }
	}
}
