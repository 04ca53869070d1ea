using System;
using System.Globalization;
using ScrumTable.Common;
using ScrumTable.UI.View.Properties;

namespace ScrumTable.UI.View.Localization
{
    /// <summary>
    /// The texts of the view in the current UI culture: the text of a property of an element is
    /// kept under "element_property" in the view's resources.
    /// </summary>
    public class LanguageDictionary
    {
        private static readonly LanguageDictionary CurrentDictionary = new LanguageDictionary();

        public static LanguageDictionary Current
        {
            get { return CurrentDictionary; }
        }

        /// <summary>
        /// The text of the property of the element, converted to T; the key where there is none.
        /// </summary>
        public T Translate<T>(string key, string property)
        {
            string text = Resources.ResourceManager.GetString(key + "_" + property, CultureInfo.CurrentUICulture) ?? key;
            return text.ChangeType<T>();
        }
    }
}
