/*
 * Names the screens and views the application can navigate to. Several targets come in pairs with
 * a NoWizard variant. Null is the first member, so it is the enum's default value.
 */
namespace ScrumTable.UI.ViewModel.Controller {
    public enum NavigationTarget {
        Null,

        RegisterView,
        RegisterViewNoWizard,
        TeamMemberSettings,
        TeamMemberSettingsNoWizard,
        StartView,

        ScrumMap,

        ProjectConfig,
        ProjectConfigNoWizard,
        SettingConfig,
        SettingConfigNoWizard,
        ProjectPlanningUserStories,
        ProjectPlanningScrumPoker,
        ProjectPlanningIterations,
        SprintPlanningTask,

        DailyScrumIndividualReport,
        DailyScrumTaskBoard,
        DailyScrumStoryBoard,
        DailyScrumBoard
    }
}
