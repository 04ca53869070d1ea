using System.ComponentModel;

namespace ScrumTable.Common.EventHandling
{

    /// <summary>
    /// The NotifyPropertyChanged class.
    /// </summary>
    public class NotifyPropertyChanged : INotifyPropertyChanged
    {
        /// <summary>
        /// Events the property changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Init a property is changed.
        /// </summary>
        protected void SendPropertyChanged(string propertyName)
        {
            // The event is null when nobody has subscribed, and invoking it then would throw a
            // NullReferenceException.
            if (null != PropertyChanged)
            {
                // Listeners receive this object as sender and the property name exactly as given.
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
