using Unity;

namespace ScrumTable.Common.Unity
{
    public static class UnityContainerUtil
    {
        /// <summary>
        /// The instance the container holds, or builds, for the type T.
        /// </summary>
        public static T Resolve<T>(IUnityContainer container)
        {
            PreCondition.AssertNotNull(container, "container");
            return container.Resolve<T>();
        }
    }
}
