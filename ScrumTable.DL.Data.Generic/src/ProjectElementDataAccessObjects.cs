/*
 * Concrete readers for the elements below a project, each plugging one cache collection and one
 * data object type into ProjectElementDataAccessObjectBase. Iterations, teams, reports and work
 * item types sit directly below the project chain. Transitions and field definitions sit one level
 * lower, below chains of the form (project, owner), so those two classes also override the owner
 * chains and find the owner by the top id of the parent chain. Every call wraps each element in a
 * new data object.
 */
using System.Collections.Generic;
using System.Linq;
using ScrumTable.Common.Collections;
using ScrumTable.DL.Data.Common;
using ScrumTable.DL.Data.Generic.Cache;

namespace ScrumTable.DL.Data.Generic
{
    /// <summary>
    /// The iterations of a project.
    /// </summary>
    internal class IterationDataAccessObject : ProjectElementDataAccessObjectBase<CacheIteration>
    {
        internal IterationDataAccessObject(GenericDataContextBase context) : base(context) { }

        /// <summary>
        /// The parent chain is not looked at: every iteration of the project is returned, whatever
        /// chain below the project was given.
        /// </summary>
        protected override IEnumerable<CacheIteration> GetElements(CacheProject project, ValueChain<string> parentIdChain)
        {
            return project.Iterations;
        }

        protected override IDataObject CreateDataObject(CacheIteration element)
        {
            return new IterationDataObject(this, element);
        }
    }

    /// <summary>
    /// The teams of a project.
    /// </summary>
    internal class TeamDataAccessObject : ProjectElementDataAccessObjectBase<CacheTeam>
    {
        internal TeamDataAccessObject(GenericDataContextBase context) : base(context) { }

        protected override IEnumerable<CacheTeam> GetElements(CacheProject project, ValueChain<string> parentIdChain)
        {
            return project.Teams;
        }

        protected override IDataObject CreateDataObject(CacheTeam element)
        {
            return new TeamDataObject(this, element);
        }
    }

    /// <summary>
    /// The reports of a project.
    /// </summary>
    internal class ReportDataAccessObject : ProjectElementDataAccessObjectBase<CacheReport>
    {
        internal ReportDataAccessObject(GenericDataContextBase context) : base(context) { }

        protected override IEnumerable<CacheReport> GetElements(CacheProject project, ValueChain<string> parentIdChain)
        {
            return project.Reports;
        }

        protected override IDataObject CreateDataObject(CacheReport element)
        {
            return new ReportDataObject(this, element);
        }
    }

    /// <summary>
    /// The work item types of a project.
    /// </summary>
    internal class TypeDataAccessObject : ProjectElementDataAccessObjectBase<CacheWorkItemType>
    {
        internal TypeDataAccessObject(GenericDataContextBase context) : base(context) { }

        protected override IEnumerable<CacheWorkItemType> GetElements(CacheProject project, ValueChain<string> parentIdChain)
        {
            return project.WorkItemTypes;
        }

        protected override IDataObject CreateDataObject(CacheWorkItemType element)
        {
            return new TypeDataObject(this, element);
        }
    }

    /// <summary>
    /// The workflow transitions of a work item type, below the chain (project, type).
    /// </summary>
    internal class TransitionDataAccessObject : ProjectElementDataAccessObjectBase<CacheTransition>
    {
        internal TransitionDataAccessObject(GenericDataContextBase context) : base(context) { }

        /// <summary>
        /// Gives one chain per work item type; a project P with types T1 and T2 yields (P, T1) and
        /// (P, T2), and the base GetAll fills one level for each.
        /// </summary>
        protected override IEnumerable<ValueChain<string>> GetOwnerChains(CacheProject project)
        {
            return project.WorkItemTypes.Select(type => new ValueChain<string>(project.UniqueId, type.UniqueId)).ToList();
        }

        protected override IEnumerable<CacheTransition> GetElements(CacheProject project, ValueChain<string> parentIdChain)
        {
            // The top of the parent chain names the type; an unknown id yields an empty list
            // rather than an error.
            CacheWorkItemType type = project.WorkItemTypes.TryGetById(parentIdChain.Top);
            return (type == null) ? new CacheTransition[0] : (IEnumerable<CacheTransition>)type.Workflow.Transitions;
        }

        protected override IDataObject CreateDataObject(CacheTransition element)
        {
            return new TransitionDataObject(this, element);
        }
    }

    /// <summary>
    /// The field definitions of a work item type or the parameters of a report, below the chain
    /// (project, type or report).
    /// </summary>
    internal class MetaDataAccessObject : ProjectElementDataAccessObjectBase<CacheFieldDefinition>
    {
        internal MetaDataAccessObject(GenericDataContextBase context) : base(context) { }

        protected override IEnumerable<ValueChain<string>> GetOwnerChains(CacheProject project)
        {
            // Type ids are listed before report ids, and each becomes a chain (project id, owner
            // id) just like the transition chains.
            return project.WorkItemTypes.Select(type => type.UniqueId).Concat(project.Reports.Select(report => report.UniqueId))
                          .Select(ownerId => new ValueChain<string>(project.UniqueId, ownerId)).ToList();
        }

        protected override IEnumerable<CacheFieldDefinition> GetElements(CacheProject project, ValueChain<string> parentIdChain)
        {
            // The id is tried as a work item type first and only then as a report, so if both
            // match, the type's field definitions are returned.
            CacheWorkItemType type = project.WorkItemTypes.TryGetById(parentIdChain.Top);
            if (type != null)
            {
                return type.FieldDefinitions;
            }
            CacheReport report = project.Reports.TryGetById(parentIdChain.Top);
            // Report field definitions are cast to CacheFieldDefinition; an id that matches
            // neither a type nor a report gives an empty list.
            return (report == null) ? new CacheFieldDefinition[0] : report.FieldDefinitions.Cast<CacheFieldDefinition>();
        }

        protected override IDataObject CreateDataObject(CacheFieldDefinition element)
        {
            return new MetaDataObject(this, element);
        }
    }
}
