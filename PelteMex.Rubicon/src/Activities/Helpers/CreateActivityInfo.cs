using System.Drawing;
using ProjectSys;

namespace PelteMex.Rubicon.Activities.Helpers
{
    /// <summary>
    /// What the front end asks a new activity to be: the file to write (the default extension of
    /// its type is added), the file it starts from, and the first page to add.
    /// </summary>
    public class CreateActivityInfo
    {
        public string TempFile { get; set; }
        public string FromFileName { get; set; }
        public ProjectFileType Type { get; set; }
        public bool CreateNewPage { get; set; }
        public string NewPageName { get; set; }
        public Size Size { get; set; }
        public Color? BackgroundColor { get; set; }
    }
}
