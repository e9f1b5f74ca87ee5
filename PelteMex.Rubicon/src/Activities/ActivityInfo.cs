/*
 * Plain data holder for one activity: its ids, name, folder, string properties, thumbnail, local
 * path, last change time, revision and interaction settings.
 */
using System;
using System.Collections.Generic;

using PelteMex.Rubicon.AppManager;

namespace PelteMex.Rubicon.Activities
{
    public class ActivityInfo
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public object FolderId { get; set; }
        public Dictionary<string, string> Properties { get; set; }
        public string ThumbnailUrl { get; set; }
        public string LocalPath { get; set; }
        public DateTime LastModified { get; set; }
        /// <summary>
        /// Defaults to true, so a new instance counts as opened unless something clears it.
        /// </summary>
        public bool OpenedSuccessfully { get; set; } = true;
        public InteractionType InteractionType { get; set; }
        public bool IsPerformanceEnabled { get; set; }
        public string ContentRevision { get; set; }
    }
}
