using System.Collections.Generic;
using Newtonsoft.Json;

// ReSharper disable once CheckNamespace
namespace PelteMex.Rubicon.Activities.ActivityBrowser
{
    /// <summary>
    /// One node of the browsable page tree, serialised for the browser; pages can hold child pages.
    /// </summary>
    public class ActivityTreeNode
    {
        /// <summary>
        /// Type of node, should be one of:
        /// Root
        /// Project
        /// Page
        /// </summary>
        public string Type { get; set; }
        
        public string Name { get; set; }
        
        public int Id { get; set; }

        /// <summary>
        /// Set only on page nodes, and only when thumbnails are requested.
        /// </summary>
        public string ThumbnailUrl { get; set; }

        public IEnumerable<ActivityTreeNode> Children { get; set; }
    }
}
