using System.Globalization;
using System.Threading;

namespace ScrumTable.UI.View.Localization
{
    /// <summary>
    /// The language the view is shown in, with the dictionary of its texts.
    /// </summary>
    public class LanguageContext
    {
        private static readonly LanguageContext CurrentContext = new LanguageContext();

        public static LanguageContext Instance
        {
            get { return CurrentContext; }
        }

        /// <summary>
        /// The name of the culture the view is shown in, e.g. "en-US"; setting it switches the
        /// texts and formats of the program's thread.
        /// </summary>
        public string CultureString
        {
            get { return Thread.CurrentThread.CurrentUICulture.Name; }
            set
            {
                CultureInfo culture = CultureInfo.GetCultureInfo(value);
                Thread.CurrentThread.CurrentUICulture = culture;
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        public LanguageDictionary Dictionary
        {
            get { return LanguageDictionary.Current; }
        }
    }
}
