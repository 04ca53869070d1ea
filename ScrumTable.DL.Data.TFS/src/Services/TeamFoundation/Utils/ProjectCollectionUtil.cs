using System;
using System.Collections.Generic;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using ScrumTable.Common;
using ScrumTable.Common.Collections;

namespace ScrumTable.DL.Data.TFS.Services.TeamFoundation.Utils
{
    /// <summary>
    /// Util methods for the <see cref="ProjectCollection"/> class.
    /// </summary>
    public static class ProjectCollectionUtil
    {
        /// <summary>
        /// Applies an action to all projects having read/write authority on the <see cref="ProjectCollection"/>.
        /// </summary>
        /// <param name="projectCollection">The project collection to iterate through.</param>
        /// <param name="forEach">The action to apply to all projects matching a given predicate.</param>
        /// <param name="toCheck">The predicate to check against.</param>
        public static void ForEachProjectWithAuthority(this ProjectCollection projectCollection, Action<Project> forEach, Predicate<Project> toCheck)
        {
            PreCondition.AssertNotNull(projectCollection, "projectCollection");
            PreCondition.AssertNotNull(forEach, "forEach");
            PreCondition.AssertNotNull(toCheck, "toCheck");

            // Rights are checked before the predicate, so toCheck only ever sees projects with
            // full read and write rights.
            projectCollection.GetProjectsWithAuthority(toCheck).ForEach(forEach);
        }

        /// <summary>
        /// Applies an action to all projects having read/write authority on the <see cref="ProjectCollection"/>.
        /// </summary>
        /// <param name="projectCollection">The project collection to iterate through.</param>
        /// <param name="forEach">The action to apply to all projects matching a given predicate.</param>
        public static void ForEachProjectWithAuthority(this ProjectCollection projectCollection, Action<Project> forEach)
        {
            PreCondition.AssertNotNull(projectCollection, "projectCollection");
            PreCondition.AssertNotNull(forEach, "forEach");

            // The always-true predicate makes the rights checks the only filter.
            projectCollection.GetProjectsWithAuthority(p => true).ForEach(forEach);
        }

        /// <summary>
        /// Gets all projects having read/write authority on the <see cref="ProjectCollection"/>.
        /// </summary>
        /// <param name="projectCollection">The project collection to iterate through.</param>
        /// <param name="toCheck">The predicate to check against.</param>
        /// <returns>all projects matching a given predicate.</returns>
        public static IEnumerable<Project> GetProjectsWithAuthority(this ProjectCollection projectCollection, Predicate<Project> toCheck)
        {
            PreCondition.AssertNotNull(projectCollection, "projectCollection");
            PreCondition.AssertNotNull(toCheck, "toCheck");

            // This is an iterator, so its preconditions run on the first MoveNext, not when the
            // method is called. The callers above assert up front for that reason.
            foreach (Project project in projectCollection)
            {
                // All four rights, direct and recursive, must hold. The && order means toCheck is
                // never called for a project lacking any of them.
                if (project.HasWorkItemReadRights &&
                    project.HasWorkItemReadRightsRecursive &&
                    project.HasWorkItemWriteRights &&
                    project.HasWorkItemWriteRightsRecursive &&
                    toCheck(project))
                {
                    yield return project;
                }
            }
        }

        /// <summary>
        /// Gets all projects having read/write authority on the <see cref="ProjectCollection"/>.
        /// </summary>
        /// <param name="projectCollection">The project collection to iterate through.</param>
        /// <returns>all projects matching a given predicate.</returns>
        public static IEnumerable<Project> GetProjectsWithAuthority(this ProjectCollection projectCollection)
        {
            // No null check here; the delegated call asserts once enumeration starts.
            return projectCollection.GetProjectsWithAuthority(p => true);
        }
    }
}
