using ScrumTable.UI.ViewModel;

namespace ScrumTable.UI.View.Extension
{
    public static class BoolExtension
    {
        /// <summary>
        /// True gives CanDrop, false None.
        /// </summary>
        public static CanDropResult ConvertBoolToEnum(this bool canDrop)
        {
            return canDrop ? CanDropResult.CanDrop : CanDropResult.None;
        }
    }
}
