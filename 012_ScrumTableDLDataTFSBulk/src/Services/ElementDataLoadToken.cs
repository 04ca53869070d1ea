/*
 * Pairs an element reference, fixed at construction, with a result slot that can be set later for
 * that reference.
 */
namespace ScrumTable.DL.Data.TFS.Bulk.Services
{
    internal class ElementDataLoadToken<TRef, TResult>
    {
        #region Properties

        internal TRef Reference { get; private set; }
        internal TResult Result { get; set; }

        #endregion

        #region Constructors

        internal ElementDataLoadToken(TRef elementRef)
        {
            Reference = elementRef;
        }

        #endregion
    }
}
