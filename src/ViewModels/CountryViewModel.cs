/*
 * Bindable country names for a picker, filled from CountryServices when the view model is created,
 * with a selected index that raises change notifications; States is never filled here.
 */
using System.Collections.ObjectModel;

namespace SwarmS3MAUI.ViewModels
{
    public class CountryViewModel : BindableObject
    {
        public ObservableCollection<string> Countries { get; } = new();

        public ObservableCollection<string> States { get; } = new();

        int _selectedCountryIndex;

        public CountryViewModel()
        {
            // The load is started without awaiting, so Countries fills after the constructor
            // returns.
            LoadDataAsync();
        }


        public int SelectedCountryIndex
        {
            get { return _selectedCountryIndex; }
            set 
            {
                _selectedCountryIndex = value;
                OnPropertyChanged(nameof(SelectedCountryIndex));
            }
        }

        async Task LoadDataAsync(CancellationToken cancellationToken = default)
        {
            var countries = await Common.Services.CountryServices.GetCountries(cancellationToken);
            foreach (var item in countries)
            {
                Countries.Add(item.CountryName);
            }
        }
    }
}
