using ScrumTable.Common;

namespace ScrumTable.BL.DM.DataManagement
{
    /// <summary>
    /// A state of a work item type's workflow, e.g. "Active", numbered in the workflow's order.
    /// States are equal when their names are.
    /// </summary>
    public class ScrumState
    {
        public ScrumState(string name, int id)
        {
            PreCondition.AssertNotNull(name, "name");

            Name = name;
            Id = id;
        }

        public string Name { get; private set; }

        public int Id { get; set; }

        public static bool operator ==(ScrumState left, ScrumState right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(ScrumState left, ScrumState right)
        {
            return !Equals(left, right);
        }

        public override bool Equals(object obj)
        {
            ScrumState other = obj as ScrumState;
            return !ReferenceEquals(other, null) && other.Name == Name;
        }

        public override int GetHashCode()
        {
            return Name.GetHashCode();
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
