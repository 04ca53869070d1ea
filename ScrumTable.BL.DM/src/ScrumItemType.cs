using System;
using System.Collections.Generic;
using System.Linq;
using ScrumTable.Common;
using ScrumTable.Common.Collections;
using ScrumTable.Common.Data;
using ScrumTable.DL.Data.Schema;

namespace ScrumTable.BL.DM.DataManagement
{
    /// <summary>
    /// Defines the type of ScrumItem being defined. Contains information about ScrumStates, workflow restrictions, etc.
    /// </summary>
	public class ScrumItemType : DomainBase
	{
		#region Fields

		private DomainCollection<Transition> _transitions;
		private DomainCollection<DomainMeta> _fieldMeta;
		private ScrumStateMapper _stateMapper;
		#endregion
		#region Properties

		/// <summary>Gets a collection of all defined Transitions</summary>
		public DomainCollection<Transition> Transitions
		{
			get
			{
				if (_transitions == null)
					_transitions = new DomainCollection<Transition>(true, Context, this, ContextInternal.Data.Storage[Schema.TransitionSchema]);
				return _transitions;
			}
		}
		/// <summary>Gets a collection of all defined MetaObjects</summary>
		public DomainCollection<DomainMeta> FieldMeta
		{
			get
			{
				if (_fieldMeta == null)
					_fieldMeta = new DomainCollection<DomainMeta>(true, Context, this, ContextInternal.Data.Storage[Schema.MetaSchema]);
				return _fieldMeta;
			}
		}
		/// <summary>Gets the name of the ScrumItemType</summary>
		public override string Name
		{
			get
			{
				return DataObject.GetData(Schema.TypeSchema.Name, String.Empty);
			}
			set
			{
				// No operation. Name is read-only
			}
		}
		/// <summary>Returns whether a strict workflow is defined. When the flag is true,then ProductOwners can change the state to any state given in the StateMappings.
		/// Then a product owner can also ignore transition-restrictions and can change to any state.</summary>
		public bool HasStrictWorkflow
		{
			// Defaults to true when the data object holds no value.
			get { return DataObject.GetData(Schema.TypeSchema.HasStrictWorkflow, true); }
		}
		/// <summary>Returns all possible ScrumState instances known to this type of ScrumItem.
		/// This allows to perform the transition from one state to another by referring to a named state,
		/// instead of properly storing a reference to the state in a local variable.</summary>
		public ScrumStateMapper StateMappings
		{
			get
			{
				if (_stateMapper == null)
				{
					_stateMapper = new ScrumStateMapper();
					// Built once from the stored states and cached. ResetChildCollections does not
					// clear it, so later state changes in the data are not picked up here.
					States.ForEach(_stateMapper.TryAddState);
				}

				return _stateMapper;
			}
		}
		/// <summary>Gets the <see cref="IDomainCollection"/> that is the owner of this item</summary>
		internal override IDomainCollection ParentCollection
		{
			get { return Parent.SearchCollection<ScrumItemType>(); }

		}
		internal override System.Collections.ICollection ChildCollections
		{
			get
			{
				return new IDomainCollection[] { Transitions, FieldMeta };
			}
		}
        protected override SchemaBase DomainSchema
        {
            get { return Schema.TypeSchema; }
        }

		protected IEnumerable<string> States
		{
			// Each stored state is turned into its string form; a missing value gives an empty
			// sequence.
			get { return DataObject.GetData<IEnumerable<object>>(Schema.TypeSchema.States, new object[] {}).Select(state => state.ToString()); }
		}

		#endregion
		#region Methods

		/// <summary>Checks if changing the state from currentState to the newState would be allowed.
		/// Note that admin users are allowed to change from any state to any other state, so this method
		/// might return false, but nevertheless the state change gets allowed for privileged users (like ProductOwner)</summary>
		/// <param name="currentState">the current state</param>
		/// <param name="newState">the new state</param>
		/// <returns>true, if the change is allowed. Returns false if workflow/transition restrictions are defined and violated by the change.</returns>
		public bool CanChangeState(ScrumState currentState, ScrumState newState)
		{
			// A null state, or one unknown to this type's mappings, is never allowed.
			if (currentState == null)
				return false;
			if (newState == null)
				return false;
			if (!StateMappings.Contains(currentState))
				return false;
			if (!StateMappings.Contains(newState))
				return false;

			// Keeping the current state is always allowed, even without a matching transition.
			if (Equals(currentState, newState))
				return true;

			// Allowed only if some transition maps from the current state to the new state.
			return Transitions.Where(tsn => StateMappings[tsn.FromState] == currentState && StateMappings[tsn.ToState] == newState).IsEmpty() == false;
		}
		public bool HasAllBidirections()
		{
			// True when every ordered pair of distinct states has a transition, e.g. 4 states need
			// 4*3 = 12.
			return Transitions.Count == CalcAllTransitionCount(StateMappings.Count);
		}

		internal void ValidateStateChange(ScrumState currentState, ScrumState newState)
		{
			// Null states throw here instead of silently giving false as CanChangeState does.
			PreCondition.AssertNotNull(currentState, "currentState");
            PreCondition.AssertNotNull(newState, "newState");

			if (!CanChangeState(currentState, newState))
				throw new TransitionNotAllowedException(Name, currentState, newState);
		}

		#endregion
		#region DomainBase Members
		protected override void ResetChildCollections()
		{
			_transitions = null;
			_fieldMeta = null;
		}

		protected override void InitializeMappings()
		{
			base.InitializeMappings();
			PropertySchemaMappings.Add(Schema.TypeSchema.Name, "Name");
			PropertySchemaMappings.Add(Schema.TypeSchema.HasStrictWorkflow, "HasStrictWorkflow");
		}
		#endregion

		private int CalcAllTransitionCount(int stateCount)
		{
			return (stateCount - 1) * stateCount;
		}
	}
}
