namespace ScrumTable.BL.DM.DataManagement.Logging
{
    /// <summary>
    /// The log category of the user's actions on the domain model.
    /// </summary>
    public sealed class ActionLogger
    {
        private ActionLogger()
        {
        }
    }
}
