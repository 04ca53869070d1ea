/*
 * Pairs the reference of an element being loaded with a slot for its result. The slot holds the
 * default value until a loader sets it.
 */
namespace ScrumTable.DL.Data.TFS.Bulk.Services
{
    internal class ElementDataLoadToken<TRef, TResult>
    {
        internal TRef Reference { get; private set; }
        internal TResult Result { get; set; }

        internal ElementDataLoadToken(TRef elementRef)
        {
            Reference = elementRef;
        }
    }
}
