/*
 * Marks the top project of a file and can rebuild every media reference beneath it from scratch.
 */
using System.IO;

using DataManager;
using PelteMex.Atom;
using PelteMex.Core;
using PelteMex.AppManager;

namespace ProjectSys
{
	public class MpsRootProject : MpsProject
	{
		public override int ObjectTypeID
		{
			get { return (int)MpsObjectType.RootProject; }
		}
		
		public MpsRootProject() 
		{
		}
		
		public MpsRootProject(string name) : base(name)
		{	
		}
		
		//
		// re-referencing
		//
		public void ReReferenceProject(IAppMngr appMngr, IAtomDC dc, bool doCommit, StreamWriter logWriter)
		{
			using (ImportInfo info = new ImportInfo(appMngr, DataManager as MpsManager, dc))
			{
				// save pending commit status, we need to set it on during this function
				bool origPend = info.MainWindow.MediaManager.PendCommits;
				info.MainWindow.MediaManager.LogWriter = logWriter;
				info.MainWindow.MediaManager.PendCommits = true;
				// Clearing first means the counts rebuilt by IncrementRefs, with thumbnails
				// regenerated, start from zero. Commits stay pending until the original setting is
				// restored and, when doCommit is set, are committed.
				info.MainWindow.MediaManager.ClearAllReferences();
				
				foreach (DataRecord rec in this)
					IncrementRefs(info, rec, true);
			
				// restore
				info.MainWindow.MediaManager.PendCommits = origPend;
				if (doCommit)
					info.MainWindow.MediaManager.CommitReferences();
				info.MainWindow.MediaManager.LogWriter = null;
			}
		}		
		
		
	} // MpsRootProject
}
