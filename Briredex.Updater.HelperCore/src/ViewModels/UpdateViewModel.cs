/*
 * Holds the title, stage and integer progress for one update in progress. Setting UpdateStage
 * stores the raw stage name and also sets UpdateStageLabel to the Localizer text for the key
 * "UpdateStage_" plus that name; for example, Downloading looks up UpdateStage_Downloading. The
 * constructor starts every model at Downloading with progress 0.
 */
using ReactiveUI;
using Briredex.Updater.Common.Models;
using Briredex.Updater.HelperCore.Services;

namespace Briredex.Updater.HelperCore.ViewModels
{
    public class UpdateViewModel : ViewModelBase
    {
        private string _title;
        private string _updateStage;
        private string _updateStageLabel ;
        private int _progress;

        public UpdateViewModel(string title)
        {
            Title = title;
            _updateStageLabel = string.Empty;
            UpdateStage = UpdateProgressStage.Downloading.ToString();
            Progress = 0;
        }

        public string Title
        {
            get => _title;
            private set => this.RaiseAndSetIfChanged(ref _title, value);
        }

        public string UpdateStageLabel
        {
            get => _updateStageLabel;
            // The setter receives the stage name but stores the localized text, not the name
            // itself.
            private set => this.RaiseAndSetIfChanged(ref _updateStageLabel,  Localizer.Instance["UpdateStage_" + value]);
        }

        public string UpdateStage
        {
            get => _updateStage;
            set
            {
                this.RaiseAndSetIfChanged(ref _updateStage, value);
                UpdateStageLabel = value.ToString();
            }
        }

        public int Progress
        {
            get => _progress;
            set => this.RaiseAndSetIfChanged(ref _progress, value);
        }
    }
}
