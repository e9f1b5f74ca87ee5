/*
 * Builds the list of updates in progress from UpdateApp entries. An entry whose Progress.Error is
 * true becomes a FailedAppUpdateViewModel, and any other entry becomes an UpdatingAppViewModel,
 * both in one collection. NoUpdatesAvailable tells the view whether that collection is empty.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ReactiveUI;
using Briredex.Updater.HelperCore.Models;

namespace Briredex.Updater.HelperCore.ViewModels
{
    public class UpdatingAppsListViewModel : ViewModelBase
    {
        private ObservableCollection<UpdatingAppViewModel> _items;
        private bool _noUpdatesAvailable;

        public UpdatingAppsListViewModel(IEnumerable<UpdateApp> items)
        {
            // With null input, Items stays null and NoUpdatesAvailable stays false, so the view
            // gets neither rows nor the empty-list state.
            if (items != null)
            {
                var mapped = items.Select(i =>
                {
                    if (i.Progress.Error)
                    {
                        return new FailedAppUpdateViewModel(i);
                    }

                    return new UpdatingAppViewModel(i);
                });

                if (Items != null && Items.Any())
                {
                    foreach (var item in Items)
                    {
                        item.Dispose();
                    }
                }

                Items = new ObservableCollection<UpdatingAppViewModel>(mapped);

                // No entries gives true; one entry, failed or not, gives false.
                NoUpdatesAvailable = !mapped.Any();
            }
        }

        public bool NoUpdatesAvailable
        {
            get => _noUpdatesAvailable;
            set => this.RaiseAndSetIfChanged(ref _noUpdatesAvailable, value);
        }

        public ObservableCollection<UpdatingAppViewModel> Items
        {
            get => _items;
            set => this.RaiseAndSetIfChanged(ref _items, value);
        }
    }
}
