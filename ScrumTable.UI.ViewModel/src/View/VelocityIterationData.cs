/*
 * Holds the planned and done story points of one iteration for a velocity view; the static factory
 * builds one for every iteration of the current project. Planned counts the points of all the
 * iteration's stories, and done counts only the stories whose state the ElementManager calls
 * closed; a story without points counts as 0. SetValues copies fresh figures into an existing
 * instance, and each setter raises a change notification so that bound views update.
 */
using System.Collections.Generic;
using System.Linq;
using ScrumTable.BL.DM.DataManagement;
using ScrumTable.Common;
using ScrumTable.Config.ElementManagement;
using ScrumTable.UI.ViewModel.Data;

namespace ScrumTable.UI.ViewModel.View
{
    /// <summary>
    /// The story points of an iteration: those planned and those done (in a closed state).
    /// </summary>
    public class VelocityIterationData : ViewModelBase
    {
        private bool _isSelected;
        private double _plannedStoryPoints;
        private double _doneStoryPoints;

        public VelocityIterationData(Iteration iteration)
        {
            PreCondition.AssertNotNull(iteration, "iteration");
            Iteration = iteration;
        }

        public Iteration Iteration { get; private set; }

        public string Name
        {
            get { return Iteration.Name; }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                SendPropertyChanged("IsSelected");
            }
        }

        public double PlannedStoryPoints
        {
            get { return _plannedStoryPoints; }
            // Private, so the figures change only through the factory's initializer or SetValues.
            private set
            {
                _plannedStoryPoints = value;
                SendPropertyChanged("PlannedStoryPoints");
            }
        }

        public double DoneStoryPoints
        {
            get { return _doneStoryPoints; }
            private set
            {
                _doneStoryPoints = value;
                SendPropertyChanged("DoneStoryPoints");
            }
        }

        /// <summary>
        /// The velocity of each iteration of the current project; the selected one is marked.
        /// </summary>
        public static IList<VelocityIterationData> CreateVelocityDataForProject(ElementManager elementManager, ScrumViewModelData scrumData, Iteration selectedIteration)
        {
            PreCondition.AssertNotNull(elementManager, "elementManager");
            PreCondition.AssertNotNull(scrumData, "scrumData");

            return scrumData.CurrentProject.Iterations.Select(iteration =>
                {
                    // Read into a list once so that both sums go over the same stories.
                    IList<UserStory> stories = iteration.Stories.ToList();
                    return new VelocityIterationData(iteration)
                        {
                            IsSelected = iteration == selectedIteration,
                            PlannedStoryPoints = stories.Sum(story => story.StoryPoints ?? 0),
                            DoneStoryPoints = stories.Where(story => story.State != null && elementManager.IsClosedState(story.State)).Sum(story => story.StoryPoints ?? 0)
                        };
                }).ToList();
        }

        /// <summary>
        /// Takes the figures of the given data of the same iteration.
        /// </summary>
        public void SetValues(VelocityIterationData other)
        {
            // A null source leaves the current figures as they are.
            if (other == null)
            {
                return;
            }
            // Only the two figures are copied; Iteration and IsSelected stay as they are.
            PlannedStoryPoints = other.PlannedStoryPoints;
            DoneStoryPoints = other.DoneStoryPoints;
        }
    }
}
