/*
 * Kind of undo edit: a value change, a move, or multiple edits.
 */
namespace ScrumTable.BL.DM.DataManagement.Tracking
{
  public enum UndoEditType
  {
    ValueChange,
    Move,
    Multiple
  }
}
