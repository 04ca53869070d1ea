/*
 * Contract for resolving extra attribute values for a given scrum item.
 */
using ScrumTable.BL.DM.DataManagement;

namespace ScrumTable.UI.ViewModel.Dynamic
{
    public interface IDynamicValueResolver
    {
        object GetOtherAttributs(IScrumItem parent);
    }
}
