/*
 * Wraps a domain Member for display, exposing its id, name and picture and saving through it.
 */
using System;
using ScrumTable.BL.DM.DataManagement;
using ScrumTable.Common;
using ScrumTable.UI.ViewModel.Data;

namespace ScrumTable.UI.ViewModel
{
    /// <summary>
    /// A member of the project, e.g. the one an item is assigned to.
    /// </summary>
    public class MemberViewModel : ViewModelBase, IViewModelData<Member>
    {
        /// <summary>
        /// Rejects a null member, so Original is never null and the getters below need no checks.
        /// </summary>
        public MemberViewModel(Member member)
        {
            PreCondition.AssertNotNull(member, "member");
            Original = member;
        }

        public Member Original { get; private set; }

        public string Id
        {
            get { return Original.Id; }
        }

        public string Name
        {
            get { return Original.Name; }
        }

        public Uri PictureUri
        {
            get { return Original.PictureUri; }
        }

        public void Save()
        {
            Original.Save();
        }

        /// <summary>
        /// Two view models are equal when their Originals compare equal with ==, so separate
        /// wrappers of one member match in collection lookups.
        /// </summary>
        public override bool Equals(object obj)
        {
            MemberViewModel other = obj as MemberViewModel;
            return other != null && other.Original == Original;
        }

        /// <summary>
        /// Hashes the wrapped member to stay consistent with Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return Original.GetHashCode();
        }
    }
}
