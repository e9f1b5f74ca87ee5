/*
 * Shared state for one in-flight update download. DownloadHelperService creates it, the downloader
 * reports progress through HandleProgress, and every caller asking for the same file awaits Task.
 * Progress is forwarded as IPC messages only while ReportProgress is on, and that flag can only be
 * switched on.
 */
using System;
using System.Threading.Tasks;
using Briredex.Updater.Common;
using Briredex.Updater.Common.Models;
using Briredex.Updater.Common.UpdaterRegistry;

namespace Briredex.Updater.UpdaterCore
{
    public class DownloadTask
    {
        /// <summary>
        /// Backing field for the one-way flag, which HandleProgress reads directly.
        /// </summary>
        private bool reportProgress;

        public RegisteredInstallation Installation;
        public IPCUpdaterService IpcMessengerService;
        public string DownloadingVersion;

        public bool ReportProgress
        {
            get
            {
                return this.reportProgress;
            }
            set
            {
                // Once the flag is true, assignments are ignored, so a later caller passing false
                // cannot silence progress that another caller asked for.
                if (this.reportProgress)
                {
                    return;
                }
                this.reportProgress = value;
            }
        }
        public Task<DownloadResponse> Task
        {
            get
            {
                return TaskCompletion.Task;
            }
        }

        /// <summary>
        /// After creation, DownloadHelperService only ORs requests into this flag.
        /// </summary>
        public bool ReportReadyToInstall { get; internal set; }
        /// <summary>
        /// Initialized here, but DownloadHelperService also supplies its own in the object
        /// initializer, and Task exposes whichever is in place.
        /// </summary>
        public TaskCompletionSource<DownloadResponse> TaskCompletion = new TaskCompletionSource<DownloadResponse>();

        /// <summary>
        /// TaskCompletionSource.SetResult throws if a result was already set, so each download must
        /// complete this exactly once.
        /// </summary>
        internal void SetResult(DownloadResponse updateDownloaded)
        {
            this.TaskCompletion.SetResult(updateDownloaded);
        }

        /// <summary>
        /// The flag is read on every call, so turning it on midway forwards only the events that
        /// follow. Failed and Completed both become DownloadFinished, with success set to false or
        /// true, and any status not listed is dropped.
        /// </summary>
        internal void HandleProgress(FileDownloadProgress progress)
        {
            if (this.reportProgress)
            {
                switch (progress.Status)
                {
                    case FileDownloadStatus.Started:
                        IpcMessengerService?.DownloadStarted(this.Installation, this.DownloadingVersion);
                        break;
                    case FileDownloadStatus.Downloading:
                        // The progress value is passed on unchanged for both the downloading and
                        // the verifying stage.
                        IpcMessengerService?.DownloadProgress(this.Installation, this.DownloadingVersion, DownloadStage.Downloading, progress.DownloadProgress);
                        break;
                    case FileDownloadStatus.Verifying:
                        IpcMessengerService?.DownloadProgress(this.Installation, this.DownloadingVersion, DownloadStage.Verifying, progress.DownloadProgress);
                        break;
                    case FileDownloadStatus.Failed:
                        IpcMessengerService?.DownloadFinished(this.Installation, this.DownloadingVersion, false, "Error Downloading or Verifying File");
                        break;
                    case FileDownloadStatus.Completed:
                        IpcMessengerService?.DownloadFinished(this.Installation, this.DownloadingVersion, true, String.Empty);
                        break;
                    default:
                        break;
                }
            }
        }
    }
}
