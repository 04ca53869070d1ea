/*
 * Flag values for whether a drop is allowed and why not.
 */
using System;

namespace ScrumTable.UI.ViewModel
{
    [Flags]
    public enum CanDropResult {
        None = 0,
        CanDrop = 1,
        WorkflowReason = 2,
        SaveReason = 4
    }
}
