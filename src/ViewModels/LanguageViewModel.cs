/*
 * Offers English and Swedish and switches the app culture when the selection changes. The
 * constructor sets the starting index from the current culture's two-letter language code by
 * writing the field directly, so no notification or culture change runs then. Each later
 * assignment to SelectedLanguageIndex raises a notification and applies the matching culture.
 */
using System.Collections.ObjectModel;
using System.Globalization;

namespace SwarmS3MAUI.ViewModels
{
    public class LanguageViewModel : BindableObject
    {
        private int _selectedLanguageIndex;

        
        public LanguageViewModel()
        {
            Languages = new ObservableCollection<string> { "English", "Swedish" };
            if (CultureInfo.CurrentCulture.TwoLetterISOLanguageName == "sv")
            {
                _selectedLanguageIndex = 1;
            }
            else
            {
                _selectedLanguageIndex = 0;
            }

        }

        public int SelectedLanguageIndex
        {
            get => _selectedLanguageIndex;
            set
            {
                _selectedLanguageIndex = value;
                OnPropertyChanged(nameof(SelectedLanguageIndex));
                // Runs on every assignment, even when the index is unchanged.
                ChangeLanguage();
            }
        }

        public ObservableCollection<string> Languages { get; set; }

        private void ChangeLanguage()
        {
            // Any index other than 1, including -1 for no selection, maps to en-US.
            CultureInfo newCulture = _selectedLanguageIndex == 1
                ? new CultureInfo("sv-SE")
                : new CultureInfo("en-US");

            Thread.CurrentThread.CurrentCulture = newCulture;
            Thread.CurrentThread.CurrentUICulture = newCulture;
            // The defaults make threads started later use the same culture, not only the current
            // thread.
            CultureInfo.DefaultThreadCurrentCulture = newCulture;
            CultureInfo.DefaultThreadCurrentUICulture = newCulture;
        }
    }

}
