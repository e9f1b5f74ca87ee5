/*
 * Exposes callback-based prediction over a BaseSwiftKeyPredictor that is built in the background.
 * The constructor starts CreateSwiftKeyPredictor, which unpacks the language's zip archive into a
 * static working folder when that folder is missing and prepares a dynamic model folder. It then
 * completes a TaskCompletionSource with the loaded predictor or its exception. Each public request
 * is fired and forgotten: its worker first awaits EnsurePredictorExists, which waits for that
 * creation. The worker then calls the predictor and invokes the caller's callback on whatever
 * thread the continuation runs. Subclasses choose the concrete predictor and the prediction limit
 * with no context.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Briteza.Prediction.SwiftKey.Interop;

namespace Briteza.Prediction.SwiftKey
{
    internal abstract class BaseSwiftKeySwiftKeyWordPredictor : ISwiftKeyWordPredictor
    {
        /// <summary>
        /// Requests for 12 or more predictions are computed inside Task.Run, while smaller ones are
        /// awaited directly.
        /// </summary>
        private const int PredictionThreadThreshold = 12;

        private readonly IBritezaPredictionLogger Logger;

        /// <summary>
        /// Holds the pending creation until EnsurePredictorExists collects the result, after which
        /// it is set to null.
        /// </summary>
        private TaskCompletionSource<BaseSwiftKeyPredictor> _createPredictorTcs;
        private BaseSwiftKeyPredictor _swiftKeyPredictor;

        public abstract int MaxPredictionsRetrievableWithNoContext { get; }

        /// <summary>Asynchronously creates a SwiftKeyPredictor.</summary>
        protected abstract Task<BaseSwiftKeyPredictor> FactorySwiftKeyPredictor(ISwiftKeySdk sdk, string license, string staticModelPath, string dynamicModelPath, string defaultPunctuationFile);

        /// <overloads>Initializes a new instance of the SwiftKeyWordPredictor class.</overloads>
        protected BaseSwiftKeySwiftKeyWordPredictor(ISwiftKeySdk sdk, IBritezaSwiftkeyPathProvider pathProvider, IBritezaPredictionLogger logger, IBritezaPredictionZipFileService zipFileService, string license, string langId)
        {
            // The supplied code is replaced by its qualified form, which names both the archive
            // and the working folders.
            langId = SwiftKeyResourceMap.GetSupportedLanguage(langId);
            if (langId == null)
            {
                // An unsupported language returns before the logger or creation task is set.
                // _createPredictorTcs then stays null, and EnsurePredictorExists treats every
                // request as a load failure.
                return;
            }
            Logger = logger;

            // Kick off the asynchronous creation of the predictor instance.
            _createPredictorTcs = new TaskCompletionSource<BaseSwiftKeyPredictor>();
            // The task source must exist before creation starts, since CreateSwiftKeyPredictor
            // completes it. Failures are both stored in the source and logged through
            // FireAndForget.
            CreateSwiftKeyPredictor(sdk, pathProvider, zipFileService, license, langId).FireAndForget(logger);
        }

        /// <summary>Gets the UID of the prediction engine.</summary>
        public string EngineUid
        {
            get
            {
                return SwiftKeyPredictionEngine.Uid;
            }
        }

        /// <summary>Update the dynamic model on SwiftKey</summary>
        /// <param name="sequenceText"> Sequence of string for the tokenizer to update. </param>
        public void UpdateDynamicModel(string sequenceText)
        {
            // Until a request has collected the created predictor, _swiftKeyPredictor is null and
            // the update is silently skipped.
            _swiftKeyPredictor?.UpdateDynamicModel(sequenceText);
        }

        /// <summary>
        /// Retrieves a list of candidates based on existing text.
        /// </summary>
        /// <param name="history">Text before the insertion point.</param>
        /// <param name="context">Text that is being actively completed.</param>
        /// <param name="separator">Word separator. For example when requesting candidates for
        /// two separate words in a single query, the words are joined by this string.</param>
        /// <param name="numPredictions">The desired number of predictions to return.</param>
        /// <param name="predictionsAction">Action to run once predictions have been computed.</param>
        public void GetPredictions(string history, string context, string separator, int numPredictions, Action<IReadOnlyList<string>> predictionsAction, CapitalizationHint capitalizationHint = CapitalizationHint.LowerCase)
        {
            // No need to await this.
            DoGetPredictions(history, context, separator, numPredictions, predictionsAction, capitalizationHint).FireAndForget(Logger);
        }

        public void GetPunctuatorActions(string existing, string added, string prediction, Action<IEnumerable<PunctuatorAction>> punctuationActions)
        {
            // Like GetPredictions, this returns at once and delivers the result through the
            // callback once the predictor is ready.
            DoGetPunctuationActions(existing, added, prediction, punctuationActions).FireAndForget(Logger);
        }

        public void IsSentenceInitial(string context, Action<bool> callback)
        {
            DoIsSentenceInitial(context, callback).FireAndForget(Logger);
        }

        private async System.Threading.Tasks.Task CreateSwiftKeyPredictor(ISwiftKeySdk sdk, IBritezaSwiftkeyPathProvider pathProvider, IBritezaPredictionZipFileService zipFileService, string license, string langId)
        {
            try
            {
                // The archive folder is required, and a missing one fails creation. The working
                // folders below are created on demand.
                if (!Directory.Exists(pathProvider.SwiftKeyModelArchivePath))
                {
                    throw new DirectoryNotFoundException("Static Model Archive Path Not Found.");
                }
                if (!Directory.Exists(pathProvider.StaticWorkingPath))
                {
                    Directory.CreateDirectory(pathProvider.StaticWorkingPath);
                }
                if (!Directory.Exists(pathProvider.DynamicWorkingPath))
                {
                    Directory.CreateDirectory(pathProvider.DynamicWorkingPath);
                }
                // Dynamic models live in a per-language subfolder of the dynamic working path, for
                // example DynamicWorkingPath/zh_CN.
                string dynamicModelPath = Path.Combine(pathProvider.DynamicWorkingPath, langId);
                if (!Directory.Exists(dynamicModelPath))
                {
                    Directory.CreateDirectory(dynamicModelPath);
                }

                string staticModelPath = Path.Combine(pathProvider.StaticWorkingPath, langId);
                // Extraction happens only when the language's static folder is absent. An existing
                // folder is reused as is, even a partly filled one.
                if (!Directory.Exists(staticModelPath))
                {
                    string sourceArchivePath = Path.Combine(pathProvider.SwiftKeyModelArchivePath, langId + ".zip");
                    // Extracts under DesiredTempPath when that folder exists, otherwise under the
                    // system temp path. The folder name is a random file name without its
                    // extension.
                    string destinationFolderPath = Path.Combine(Directory.Exists(pathProvider.DesiredTempPath) ? pathProvider.DesiredTempPath : Path.GetTempPath(), Path.GetFileNameWithoutExtension(Path.GetRandomFileName()));
                    zipFileService.ExtractZipFile(sourceArchivePath, destinationFolderPath);

                    string modelFolderPath = Path.Combine(pathProvider.StaticWorkingPath, langId);
                    if (!Directory.Exists(modelFolderPath))
                    {
                        Directory.CreateDirectory(modelFolderPath);
                    }

                    // Contents are copied into the static folder, and the temporary folder is then
                    // deleted with everything in it.
                    MoveFolderContentsRecursively(destinationFolderPath, modelFolderPath);
                    Directory.Delete(destinationFolderPath, recursive: true);
                }

                var spredictor = await FactorySwiftKeyPredictor(sdk, license, staticModelPath, dynamicModelPath, pathProvider.SwiftKeyDefaultPunctuationFilePath);
                // Completing the source releases any requests already waiting in
                // EnsurePredictorExists.
                _createPredictorTcs.SetResult(spredictor);
            }
            catch (Exception e)
            {
                _createPredictorTcs.SetException(e);
                // The exception is rethrown after being stored, so the FireAndForget started in
                // the constructor also logs it.
                throw;
            }
        }

        private void MoveFolderContentsRecursively(string sourceDirectory, string targetDirectory)
        {
            var diSource = new DirectoryInfo(sourceDirectory);
            var diTarget = new DirectoryInfo(targetDirectory);
            Directory.CreateDirectory(diTarget.FullName);

            foreach (var fi in diSource.GetFiles())
            {
                // Files are copied, overwriting any with the same name; nothing is removed from
                // the source here.
                fi.CopyTo(Path.Combine(diTarget.FullName, fi.Name), true);
            }

            foreach (var diSourceSubDir in diSource.GetDirectories())
            {
                // Recurses into each subfolder after creating the matching folder in the target.
                DirectoryInfo nextTargetSubDir = diTarget.CreateSubdirectory(diSourceSubDir.Name);
                MoveFolderContentsRecursively(diSourceSubDir.FullName, nextTargetSubDir.FullName);
            }
        }

        public void Dispose()
        {
            // Disposal is fire and forget, so this returns before the predictor is released if
            // creation is still running.
            Dispose(true).FireAndForget(Logger);
            GC.SuppressFinalize(this);
        }

        protected virtual async Task Dispose(bool disposing)
        {
            if (!disposing)
            {
                return;
            }

            // When creation is still pending, disposal waits for it so the predictor it produces
            // is also disposed. A faulted creation makes this await throw, and FireAndForget logs
            // it.
            if (_swiftKeyPredictor == null && _createPredictorTcs != null)
            {
                _swiftKeyPredictor = await _createPredictorTcs.Task;
            }
            _swiftKeyPredictor?.Dispose();
        }

        private async Task EnsurePredictorExists()
        {
            if (_swiftKeyPredictor == null)
            {
                // A missing source or a faulted task is logged and leaves _swiftKeyPredictor null.
                if (_createPredictorTcs == null || _createPredictorTcs.Task.IsFaulted)
                {
                    Logger?.LogAndTrackError(_createPredictorTcs?.Task?.Exception, "Failed to load WordPredictor.");
                    return;
                }

                // Wait for the initialization to complete.
                try
                {
                    // Waits for creation. After success, the predictor is kept in the field and
                    // later calls skip this whole block.
                    _swiftKeyPredictor = await _createPredictorTcs.Task;
                }
                catch (Exception e)
                {
                    Logger?.LogAndTrackError(e, "Failed to load WordPredictor.");
                    return;
                }
                finally
                {
                    // No longer needed.
                    _createPredictorTcs = null;
                }
            }
        }

        private async Task DoGetPredictions(string history, string context, string separator, int numPredictions,
            Action<IReadOnlyList<string>> predictionsAction, CapitalizationHint capitalizationHint)
        {
            await EnsurePredictorExists();
            // For example, 5 predictions are fetched on the current flow, while 60 are fetched
            // inside Task.Run. In both cases the results are reduced to their text before the
            // callback runs.
            if (numPredictions < PredictionThreadThreshold)
            {
                predictionsAction((await _swiftKeyPredictor.GetPredictions(history, context, separator,
                        numPredictions, capitalizationHint))
                    .Select(p => p.Prediction)
                    .ToList());
            }
            else
            {
                // No need for a full queueing mechanism, since Tasks already run on the threadpool.
                var predictions = await Task.Run(async () => (
                        await _swiftKeyPredictor.GetPredictions(
                            history, context, separator,
                            numPredictions, capitalizationHint))
                    .Select(p => p.Prediction)
                    .ToList());
                predictionsAction(predictions);
            }
        }

        private async Task DoGetPunctuationActions(string existing, string added, string prediction, Action<IEnumerable<PunctuatorAction>> punctuationActions)
        {
            await EnsurePredictorExists();
            // Punctuator actions come straight from the predictor's session with no extra
            // filtering.
            punctuationActions(await _swiftKeyPredictor.GetPunctuationActions(existing, added, prediction));
        }

        private async Task DoIsSentenceInitial(string context, Action<bool> callback)
        {
            await EnsurePredictorExists();
            callback(await _swiftKeyPredictor.IsSentenceInitial(context));
        }

        /// <summary>
        /// Find prediction candidates from sentece context.
        /// </summary>
        /// <param name="sentenceContext">Text context leading up to the current prediction.</param>
        /// <param name="wordContext">Text being actively completed.</param>
        /// <param name="numPredictions">The desired number of predictions.</param>
        /// <param name="predictionsAction">Action to run once predictions have been computed.</param>
        public void GetPredictions(string sentenceContext, string wordContext, int numPredictions, Action<IReadOnlyList<string>> predictionsAction)
        {
            // Uses ":" as the separator with lower-case capitalization. Sentence context "the" and
            // word context "qu" therefore reach the generic predictor as "the:qu".
            GetPredictions(sentenceContext, wordContext, ":", numPredictions, predictionsAction, CapitalizationHint.LowerCase);
        }
    }

    /// <summary>Implementation of a SwiftKeyWordPredictor.</summary>
    internal class GenericSwiftKeySwiftKeyWordPredictor : BaseSwiftKeySwiftKeyWordPredictor
    {
        /// <summary>
        /// Generic predictors report 60, while the Chinese one reports 200.
        /// </summary>
        public override int MaxPredictionsRetrievableWithNoContext => 60;

        /// <summary>Initializes a new instance of the SwiftKeyWordPredictor class.</summary>
        public GenericSwiftKeySwiftKeyWordPredictor(ISwiftKeySdk sdk, IBritezaSwiftkeyPathProvider pathProvider, IBritezaPredictionLogger logger, IBritezaPredictionZipFileService zipFileService, string license, string langId)
            : base(sdk, pathProvider, logger, zipFileService, license, langId)
        {
        }

        /// <summary>Asynchronously creates a generic SwiftKeyPredictor.</summary>
        protected override async Task<BaseSwiftKeyPredictor> FactorySwiftKeyPredictor(ISwiftKeySdk sdk, string license, string staticModelPath, string dynamicModelPath, string defaultPunctuationFile)
        {
            // The full CreateAsync load finishes before the predictor is handed to the task
            // source.
            var impl = new GenericSwifKeyPredictor();
            await impl.CreateAsync(sdk, license, staticModelPath, dynamicModelPath, defaultPunctuationFile);
            return impl;
        }
    }

    /// <summary>Implementation of a Chinese SwiftKeyWordPredictor.</summary>
    internal class ChineseSwiftKeySwiftKeyWordPredictor : BaseSwiftKeySwiftKeyWordPredictor
    {
        public override int MaxPredictionsRetrievableWithNoContext => 200;

        /// <summary>Initializes a new instance of the SwiftKeyWordPredictor class.</summary>
        public ChineseSwiftKeySwiftKeyWordPredictor(ISwiftKeySdk sdk, IBritezaSwiftkeyPathProvider pathProvider, IBritezaPredictionLogger logger, IBritezaPredictionZipFileService zipFileService, string license, string langId)
            : base(sdk, pathProvider, logger, zipFileService, license, langId)
        {
        }

        /// <summary>Asynchronously creates a Chinese SwiftKeyPredictor.</summary>
        protected override async Task<BaseSwiftKeyPredictor> FactorySwiftKeyPredictor(ISwiftKeySdk sdk, string license, string staticModelPath, string dynamicModelPath, string defaultPunctuationFile)
        {
            // Same as the generic factory, but builds the Pinyin-searching Chinese predictor.
            var impl = new ChineseSwiftKeyPredictor();
            await impl.CreateAsync(sdk, license, staticModelPath, dynamicModelPath, defaultPunctuationFile);
            return impl;
        }
    }
}
