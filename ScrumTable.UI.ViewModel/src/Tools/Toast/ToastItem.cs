namespace ScrumTable.UI.ViewModel.Tools.Toast
{
    /// <summary>
    /// A message shown as a toast: its title (a text key), its type and its content.
    /// </summary>
    public class ToastItem
    {
        private readonly object _content;

        public ToastItem(string titleKey, ToastType type, object content)
        {
            TitleKey = titleKey;
            Type = type;
            _content = content;
        }

        public string TitleKey { get; private set; }

        public ToastType Type { get; private set; }

        public object Content
        {
            get { return _content; }
        }

        public T GetContent<T>() where T : class
        {
            return _content as T;
        }
    }
}
