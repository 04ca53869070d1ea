namespace ScrumTable.UI.ViewModel.Controller
{
    public static class NavigationTargetUtil
    {
        /// <summary>
        /// Tells whether the screen is a step of the set-up wizard (register, team members,
        /// project, settings), as opposed to its stand-alone form ("NoWizard").
        /// </summary>
        public static bool IsWizardTarget(NavigationTarget target)
        {
            switch (target)
            {
                case NavigationTarget.RegisterView:
                case NavigationTarget.TeamMemberSettings:
                case NavigationTarget.ProjectConfig:
                case NavigationTarget.SettingConfig:
                    return true;
                default:
                    return false;
            }
        }
    }
}
