/*
 * Plain holder of source and destination file names plus a project file type.
 */
using System;

namespace ProjectSys
{
    public class NewProjectData
    {
        public string SrcFilename { get; set; }
        public string DestFilename { get; set; }
        public ProjectFileType Type { get; set; }
    }
}
