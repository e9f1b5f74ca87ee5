/*
 * A plain data holder with no behaviour. Strings start null, flags start false, the two dates
 * start null and Categories starts with no list at all.
 */
using System;
using System.Collections.Generic;

namespace PelteMex.Rubicon.Activities
{
    /// <summary>
    /// The root project's properties as the front end shows and edits them. Each value is read
    /// from and written to the root project's property list under its ContentPropertyList key.
    /// </summary>
    public class ActivityProperties
    {
        public string FileName { get; set; }
        public string Target { get; set; }
        /// <summary>
        /// Nullable, so a project with no stored creation time can leave it empty rather than show
        /// the DateTime default.
        /// </summary>
        public DateTime? CreatedAt { get; set; }
        public string CreatedBy { get; set; }
        public string CreatedWith { get; set; }
        /// <summary>
        /// Nullable for the same reason as CreatedAt.
        /// </summary>
        public DateTime? ModifiedAt { get; set; }
        public string ModifiedWith { get; set; }
        public string Description { get; set; }
        public string DeveloperKey { get; set; }
        public string Tags { get; set; }
        public string ProjectFileType { get; set; }
        public string ProjectOpenAction { get; set; }
        public string ProjectOpenActionWhen { get; set; }
        public string ProjectOpenPage { get; set; }
        public string HelpText { get; set; }
        public string ProjectOwner { get; set; }
        public string ProjectSku { get; set; }
        public string Version { get; set; }
        public string FromVersion { get; set; }
        public string FromFile { get; set; }
        /// <summary>
        /// Defaults to false, like every other flag here.
        /// </summary>
        public bool NonAccessible { get; set; }
        public string ContentVersion { get; set; }
        public string ProductId { get; set; }
        public string ProductUrl { get; set; }
        public bool HasCompletion { get; set; }
        public bool HasScore { get; set; }
        public bool HasPerfEvents { get; set; }
        public bool EmbedSymbols { get; set; }
        public bool SmallPageThumbnails { get; set; }
        public bool HasThumbnail { get; set; }
        public string ThumbnailUrl { get; set; }
        public ActivityContentType ContentType { get; set; }
        /// <summary>
        /// No list is created here, so whoever fills the properties must set one before adding
        /// entries.
        /// </summary>
        public List<ActivityCategory> Categories { get; set; }
    }
}
