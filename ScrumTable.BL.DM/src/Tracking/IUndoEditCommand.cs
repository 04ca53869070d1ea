/*
 * Undo record that can revert or reapply its edit within Context.
 */
namespace ScrumTable.BL.DM.DataManagement.Tracking
{
  internal interface IUndoEditCommand : IUndoEdit
  {
    IDomainContext Context { get; set; }

    void CallUndo();
    void CallRedo();
  }
}
