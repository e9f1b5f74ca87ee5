/*
 * Builds a tree of ActivityTreeNode objects from an activity's root project, for browsing its
 * pages and projects. BuildTree makes the Root node and hands off to AddChildren, which walks each
 * folder's records recursively, turns pages and projects into nodes and drops every other record
 * type. ShouldAddNode supplies the record filter: everything when setupOnly is false, otherwise
 * only projects and pages that report setup variables. A rejected record also drops its whole
 * subtree, because its children are never visited. Thumbnails are loaded only for pages, and only
 * when includeThumbnails is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataManager;
using PelteMex.Rubicon.Images;
using ProjectSys;

// ReSharper disable once CheckNamespace
namespace PelteMex.Rubicon.Activities.ActivityBrowser
{
    public class ActivityTreeNodeBuilder : IActivityTreeNodeBuilder
    {
        public ActivityTreeNode BuildTree(MpsRootProject rootProject, bool setupOnly, bool includeThumbnails)
        {
            // Replace strips every ".bpf" in the name, not only a trailing one, so "Math.bpf"
            // becomes "Math".
            return new ActivityTreeNode
            {
                Type = "Root",
                Id = rootProject.RecordID,
                Children = AddChildren(rootProject, setupOnly, includeThumbnails),
                Name = rootProject.Name.Replace(".bpf", "")
            };
        }
        
        private IEnumerable<ActivityTreeNode> AddChildren(DataFolder folder, bool setupOnly, bool includeThumbnails)
        {
            var children = new List<ActivityTreeNode>();
            foreach (var record in folder.Where(ShouldAddNode(setupOnly)))
            {
                switch (record)
                {
                    // Pages are folders as well, so their own child records are walked and
                    // filtered the same way as a project's.
                    case MpsPage page:
                        children.Add(new ActivityTreeNode
                        {
                            Name = page.Name,
                            Type = "Page",
                            Id = page.RecordID,
                            ThumbnailUrl = includeThumbnails ? page.LoadThumbnailRaw().ToImageDataUrl() : null,
                            Children = AddChildren(page, setupOnly, includeThumbnails),
                        });
                        break;
                    case MpsProject proj:
                        children.Add(new ActivityTreeNode
                        {
                            Name = proj.Name,
                            Type = "Project",
                            Id = proj.RecordID,
                            Children = AddChildren(proj, setupOnly, includeThumbnails),
                        });
                        break;
                }


            }

            return children;
        }

        private Func<DataRecord, bool> ShouldAddNode(bool setupOnly)
        {
            if (!setupOnly)
            {
                return _ => true;
            }
            
            return record =>
            {
                switch (record)
                {
                    case MpsProject proj when !proj.HasSetupVariables(true):
                        return false;
                    case MpsPage proj when !proj.HasSetupVariables(false):
                        return false;
                }
                // Records that are neither projects nor pages pass this filter but are still
                // skipped by the switch in AddChildren.
                return true;
            };
        }
    }
}
