using System.Diagnostics;

namespace ScrumTable.UI.View.WinTouch.Util
{
    /// <summary>
    /// Tells whether the program runs on a Surface table.
    /// </summary>
    public static class SurfaceUtil
    {
        private const string SurfaceShellProcess = "SurfaceShell";

        /// <summary>
        /// True where the Surface shell runs on this machine.
        /// </summary>
        public static bool IsSurfaceRunning()
        {
            return Process.GetProcessesByName(SurfaceShellProcess).Length > 0;
        }
    }
}
