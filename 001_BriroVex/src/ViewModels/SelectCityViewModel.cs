/*
 * Backs the city picker. It loads the city list once in the background into AllCities, and Cities
 * holds the filtered and sorted copy shown on screen. Each Filter change cancels any pending 500
 * ms delay and starts a new one, so only the last keystroke in a burst reruns ShowCities.
 * Selecting a city navigates back with the city in the query string.
 */
using BriroVex.Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace BriroVex.ViewModels
{
    class SelectCityViewModel : BaseViewModel
    {
        List<City> AllCities;
        public SelectCityViewModel()
        {
            Title = "Selecciona la ciudad";
            AllCities = new List<City>();
            Cities = new System.Collections.ObjectModel.ObservableCollection<City>();
            CitySelected = new Command<City>(OnCitySelected);

            // Loading starts on a thread-pool thread during construction, and FillCities turns any
            // exception into an alert.
            Task.Run(async () => await FillCities());

            // The debounce below schedules its continuation with
            // TaskScheduler.FromCurrentSynchronizationContext, which throws when the current
            // thread has no context.
            ProvideSynchronizationContext();
        }

        private async void OnCitySelected(City city)
        {
            // A null selection is ignored.
            if (city == null)
                return;

            // City and State are escaped into the query string, and the activation page unescapes
            // them when it receives them.
            await Shell.Current.GoToAsync($"..?CityID={city.ID}&City={Uri.EscapeDataString(city.Name)}&State={Uri.EscapeDataString(city.State)}&Lada={city.Lada}");
        }

        private async Task FillCities()
        {
            try
            {
                await ShowCities();
            }
            catch (Exception ex)
            {
                Device.BeginInvokeOnMainThread(async () =>
                    await Application.Current.MainPage.DisplayAlert("Oops", "Error al cargar las ciudades:" + ex.Message, "Ok"));
            }
        }

        private async Task ShowCities()
        {
            // The service is queried only while AllCities is empty. If it returned no cities, each
            // later filter change queries it again.
            if (AllCities.Count == 0)
            {
                var citiesFromAPI = await ICC.GetCities();
                AllCities = citiesFromAPI.ToList();
            }

            IEnumerable<City> citiesFiltered;

            if (string.IsNullOrWhiteSpace(Filter))
                citiesFiltered = AllCities;
            else
            {
                var culture = new CultureInfo("es-MX");
                // Matches the filter as a case-insensitive, culture-aware substring of
                // "State|Name|Lada". For example, a filter equal to part of a state name lists
                // every city in that state.
                citiesFiltered = AllCities.Where(x => culture.CompareInfo.IndexOf(x.AllFieldsText, Filter, CompareOptions.IgnoreCase) >= 0);
            }

            // Cities is rebuilt on the main thread, ordered by state and then by name.
            Device.BeginInvokeOnMainThread(() =>
            {
                Cities.Clear();
                foreach (var city in citiesFiltered.OrderBy(x => x.State).ThenBy(x => x.Name))
                {
                    Cities.Add(city);
                }
            });
        }

        public System.Collections.ObjectModel.ObservableCollection<City> Cities { get; }
        public Command<City> CitySelected { get; }

        string _Filter;
        public string Filter
        {
            get => _Filter;
            set
            {
                SetProperty(ref _Filter, value);

                // Every change to Filter starts a debounce. The previous pending one is cancelled
                // inside.
                Task.Run(async () => await DelayedQueryForKeyboardTypingSearches().ConfigureAwait(false));
            }
        }

        public void ProvideSynchronizationContext()
        {
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
        }

        private CancellationTokenSource throttleCts = new CancellationTokenSource();
        private async Task DelayedQueryForKeyboardTypingSearches()
        {
            Device.BeginInvokeOnMainThread(
                async () =>
                {
                    try
                    {
                        // The new source is swapped in and the old one cancelled, so the pending
                        // delay of the previous keystroke ends. The token read on the next line
                        // belongs to the new source.
                        Interlocked.Exchange(ref throttleCts, new CancellationTokenSource()).Cancel();
                        // OnlyOnRanToCompletion skips ShowCities when the delay was cancelled, and
                        // the catch swallows the resulting cancellation. For example, typing "mo"
                        // and then "mon" within 500 ms filters only by "mon".
                        await Task.Delay(TimeSpan.FromMilliseconds(500), throttleCts.Token)
                        .ContinueWith(
                          async task => await ShowCities(), CancellationToken.None, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.FromCurrentSynchronizationContext());
                    }
                    catch (Exception) { }
                });
        }
    }
}
