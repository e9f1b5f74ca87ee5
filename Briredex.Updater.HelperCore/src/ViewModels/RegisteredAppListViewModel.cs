/*
 * Builds the registered-apps list as a new collection of RegisteredAppViewModel rows. A row is
 * marked faulted when an in-progress update for the same installation location reports an error.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ReactiveUI;
using Briredex.Updater.HelperCore.Models;

namespace Briredex.Updater.HelperCore.ViewModels
{
    public class RegisteredAppListViewModel : ViewModelBase
    {
        private ObservableCollection<RegisteredAppViewModel> _items;

        public RegisteredAppListViewModel(IEnumerable<RegisteredApp> items, IEnumerable<UpdateApp> updates)
        {
            var mapped =
                items.Select(i =>
                {
                    // Uses the first update whose InstallationLocation equals the app's. No match,
                    // or a null Progress, gives false, and a matching update with Progress.Error
                    // true gives a faulted row.
                    var isFaulted = updates.FirstOrDefault(u => u.InstallationLocation == i.InstallationLocation)?.Progress?.Error ?? false;
                    return new RegisteredAppViewModel(i, isFaulted);
                });

            if (Items != null && Items.Any())
            {
                foreach (var item in Items)
                {
                    item.Dispose();
                }
            }
            
            // The ObservableCollection constructor enumerates the deferred Select, so the rows are
            // created here.
            Items = new ObservableCollection<RegisteredAppViewModel>(mapped);
        }

        public ObservableCollection<RegisteredAppViewModel> Items
        {
            get => _items;
            set => this.RaiseAndSetIfChanged(ref _items, value);
        }
    }
}
