/*
 * Display state for one app in the updating list, copied once from an UpdateApp in the
 * constructor. All setters are private, so only the constructor and Dispose change the values, and
 * change notifications fire during construction. The stage is shown through a localized label.
 */
using Avalonia.Media.Imaging;
using ReactiveUI;
using Briredex.Updater.HelperCore.Models;
using Briredex.Updater.HelperCore.Services;

namespace Briredex.Updater.HelperCore.ViewModels
{
    public class UpdatingAppViewModel : ViewModelBase
    {
        private Bitmap _icon;
        private string _title;
        private string _version;
        private string _updateStage;
        private string _updateStageLabel = string.Empty;
        private int _progress;
        private bool _isFaulted;

        public UpdatingAppViewModel(UpdateApp app)
        {
            Icon = app.Icon;
            Title = app.Title;
            Version = app.Version;
            UpdateStage = app.Progress.GetStageAsString();
            Progress = app.Progress.StageProgress;
            IsFaulted = app.Progress.Error;
        }

        public string Title
        {
            get => _title;
            private set => this.RaiseAndSetIfChanged(ref _title, value);
        }

        public string Version
        {
            get => _version;
            private set => this.RaiseAndSetIfChanged(ref _version, value);
        }
    
        public Bitmap Icon
        {
            get => _icon;
            private set => this.RaiseAndSetIfChanged(ref _icon, value);
        }

        public string UpdateStage
        {
            get => _updateStage;
            private set
            {
                this.RaiseAndSetIfChanged(ref _updateStage, value);
                // Setting the stage also sets the label, so both change together from one
                // assignment.
                UpdateStageLabel = value.ToString();
            }
        }

        public string UpdateStageLabel
        {
            get => _updateStageLabel;
            // The setter stores localized text, not its argument. A stage named Install is looked
            // up as "UpdateStage_Install", and a missing key yields the localizer's "language:key"
            // text.
            private set => this.RaiseAndSetIfChanged(ref _updateStageLabel, Localizer.Instance[$"UpdateStage_{value}"]);
        }
    
        public int Progress
        {
            get => _progress;
            private set => this.RaiseAndSetIfChanged(ref _progress, value);
        }
    
        public bool IsFaulted
        {
            get => _isFaulted;
            private set => this.RaiseAndSetIfChanged(ref _isFaulted, value);
        }

        public void Dispose()
        {
            // Icon holds the same Bitmap reference as the UpdateApp it came from, so disposing it
            // here also disposes that object's bitmap. The fields are cleared directly and raise
            // no change notifications.
            _icon?.Dispose();
            _icon = null;
            _title = null;
            _version = null;
        }
    }
}
