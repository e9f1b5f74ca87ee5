namespace Briredex.Updater.HelperCore.ViewModels
{
    /// <summary>
    /// Read-only data for the about view; both values are fixed at construction and never change.
    /// </summary>
    public class AboutWindowViewModel : ViewModelBase
    {
        public AboutWindowViewModel(string version, string copyrightYear)
        {
            Version = version;
            CopyrightYear = copyrightYear;
        }

        public string Version { get; }
        public string CopyrightYear { get; }
    }
}
