/*
 * Wraps one SwiftKey SDK session and turns plain text requests into SDK calls. CreateAsync must
 * run first: it opens the session, loads punctuation rules, loads the static and then the dynamic
 * model set, writes the trainer and creates the tag selector used for training. Subclasses supply
 * the prediction call. The generic one tokenizes the whole request into context and current word,
 * while the Chinese one enables stochastic tokenization and searches by Pinyin. Dispose releases
 * the tag selector, session and SDK together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Briteza.Prediction.SwiftKey
{
    /// <summary>Wraps an ISwiftKeySdk instance to expose the bits that the SwiftKeyWordPredictor
    /// cares about.</summary>
    internal abstract class BaseSwiftKeyPredictor
    {
        #region Constants

        /// <summary>
        /// Extra prediction slots asked of the filter, since entries that begin with punctuation
        /// are removed afterwards.
        /// </summary>
        protected const int PossiblePunctuation = 2;

        private static readonly IBritezaPredictionLogger Logger;

        #endregion Constants

        #region Fields

        private bool _disposed;

        /// <summary>
        /// Sdk, Session and TagSelector are set by CreateAsync and cleared by Dispose, so they are
        /// null before creation and after disposal.
        /// </summary>
        protected ISwiftKeySdk Sdk;
        protected ISession Session;
        protected ITagSelector TagSelector;

        #endregion Fields

        #region Methods

        /// <summary>Returns SwiftKey predictions from the given parameters.</summary>
        /// <param name="history">The history input (text before the insertion point).</param>
        /// <param name="context">The context (word/string currently being typed).</param>
        /// <param name="separator">The separator in the input.</param>
        /// <param name="numPredictions">The number of predictions requested.</param>
        public abstract Task<IReadOnlyList<IPrediction>> GetPredictions(string history, string context,
            string separator, int numPredictions, CapitalizationHint capitalization);

        public async Task CreateAsync(ISwiftKeySdk sdk, string license, string staticModelPath, string dynamicModelPath, string defaultPunctuationFile)
        {
            Sdk = sdk;
            Session = await Sdk.CreateSession(license);

            // A null file path skips punctuation rules. A failed load is logged and creation
            // continues.
            if (defaultPunctuationFile != null)
            {
                if (!await LoadDefaultPunctuation(defaultPunctuationFile))
                {
                    Logger?.LogAndTrackError("Failed to load default punctuation from the static model path of " + defaultPunctuationFile + ".");
                }
            }

            await LoadModels(staticModelPath, dynamicModelPath);

            // The trainer is written once after both model sets load. A failure is logged but does
            // not stop creation.
            if (!await Session.Trainer.Write())
            {
                Logger?.LogAndTrackError("Failed to write to trainer for session with static model path of " + staticModelPath + ".");
            }

            // This selector covers all models and is later passed to Trainer.AddSequence in
            // UpdateDynamicModel.
            TagSelector = await Sdk.CreateAllModelsTagSelector();
        }

        protected virtual async Task<bool> LoadDefaultPunctuation(string defaultPunctuationFile)
        {
            return await Session.Punctuator.AddRulesFromFile(defaultPunctuationFile);
        }

        protected virtual async Task LoadModels(string staticModelPath, string dynamicModelPath)
        {
            // Load the static model set.

            using (var sModelSetDesc = await Sdk.CreateModelSetDescription(staticModelPath))
            {
                // The static set is loaded first, and each description is disposed as soon as its
                // Load completes.
                await Session.Load(sModelSetDesc);
            }

            // Load the dynamic model set.
            using (var dModelSetDesc = await Sdk.CreateDynamicModelSetDescription(
                dynamicModelPath, 4, modelType: DynamicModelType.PrimaryDynamicModel))
            {
                // The dynamic set is created with an n-gram order of 4 and loaded into the same
                // session after the static one.
                await Session.Load(dModelSetDesc);
            }
        }

        /// <summary>Disposes of the SwiftKeyPredictor instance.</summary>
        ~BaseSwiftKeyPredictor()
        {
            // The finalizer passes false, which releases nothing and only marks the object
            // disposed.
            Dispose(false);
        }
        #endregion Methods

        /// <overloads>Initializes a new instance of the SwiftKeyPredictor class.</overloads>
        protected BaseSwiftKeyPredictor()
        {
        }

        public abstract void UpdateDynamicModel(string sequenceText);

        public virtual async Task<IEnumerable<PunctuatorAction>> GetPunctuationActions(string existing, string added, string prediction)
        {
            return await Session.Punctuator.GetPunctuatorActions(existing, added, prediction);
        }

        public virtual async Task<bool> IsSentenceInitial(string context)
        {
            var sequence = await Session.Tokenizer.Split(context);
            return await Session.SentenceSegmenter.IsSentenceInitial(sequence);
        }

        /// <summary>Disposes of the SwiftKeyPredictor instance.</summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Uses the non-short-circuit &, but both operands are plain booleans, so the result
            // matches &&. Resources are released only on an explicit Dispose, and only the first
            // time.
            if (!_disposed & disposing)
            {
                // Release order is tag selector, session, then the SDK that created them. Each
                // field is nulled so a later call finds nothing to release, and the SDK given to
                // CreateAsync is disposed here as well.
                TagSelector?.Dispose();
                TagSelector = null;
                Session?.Dispose();
                Session = null;
                Sdk?.Dispose();
                Sdk = null;
            }
            this._disposed = true;
        }
    }

    internal class GenericSwifKeyPredictor : BaseSwiftKeyPredictor
    {
        private readonly IBritezaPredictionLogger Logger;

        public override async Task<IReadOnlyList<IPrediction>> GetPredictions(string history, string context, string separator, int numPredictions, CapitalizationHint capitalizationHint)
        {
            var request = $"{history}{separator}{context}";
            var newMsg = request;

            if (string.IsNullOrEmpty(request))
                newMsg = string.Empty;
            else if (char.IsPunctuation(request, request.Length - 1))
                newMsg = request.Substring(0, request.Length - 1);

            // Verbatim mode is disabled; for 5 requested predictions the filter total is 7.
            var filter = await Sdk.CreateResultsFilter(numPredictions + PossiblePunctuation, capitalizationHint, VerbatimMode.Disabled);
            // Passes a context size of 10 and marks the text as the start of a message.
            var ccword = await Session.Tokenizer.SplitContextCurrentWord(newMsg, 10, true);
            // Entries that are empty or that start with a punctuation character are removed before
            // the list is built.
            var predictions = (await Session.Predictor.GetPredictions(ccword, filter)).Where(
                p => !string.IsNullOrEmpty(p.Prediction)
                  && !char.IsPunctuation(p.Prediction[0])).ToList();

            // SwiftKey keeps a memory of the previous session, it creates a crash when user attempts to correct the
            // their previous session, by disposing them we can avoid that crash from happening.
            ccword?.Dispose();
            filter?.Dispose();

            return predictions;
        }

        public override void UpdateDynamicModel(string sequenceText)
        {
            // Null or empty text is ignored without starting any work.
            if (!String.IsNullOrEmpty(sequenceText))
            {
                // Training runs on the thread pool and the method returns without waiting, so the
                // caller never learns when or whether the write finished.
                var asyncAwaiter = System.Threading.Tasks.Task.Run(async () =>
                {

                    if ((Session?.Tokenizer == null) || (Session.Trainer == null))
                    {
                        return;
                    }
                    using (var sequence = await Session.Tokenizer.Split(sequenceText))
                    {
                        // Each sequence is added under the all-models tag selector and written
                        // immediately, so training is persisted on every call.
                        await Session.Trainer.AddSequence(sequence, TagSelector);
                        if (!await Session.Trainer.Write())
                        {
                            Logger?.LogAndTrackError("Failed to write " + sequenceText + " to trainer.");
                        }
                    }
                });
            }
        }
    }

    internal class ChineseSwiftKeyPredictor : GenericSwifKeyPredictor
    {
        protected override async Task LoadModels(string staticModelPath, string dynamicModelPath)
        {
            await base.LoadModels(staticModelPath, dynamicModelPath);
            // Stochastic tokenization is turned on only after both model sets have loaded.
            await Session.EnableStochasticTokenization(true);
        }

        public override async Task<IReadOnlyList<IPrediction>> GetPredictions(string history, string context, string separator, int numPredictions, CapitalizationHint capitalizationHint)
        {
            // Uses the same two-slot margin as the generic predictor but with a Pinyin search
            // type. The separator argument is not used here.
            var filter = await Sdk.CreateResultsFilter(numPredictions + 2, capitalizationHint, VerbatimMode.Disabled, PredictionMode.CurrentWordPredict, CorrectionMode.Default, PredictionSearchType.Pinyin);
            // Only the history is tokenized. The context string is passed to the predictor as
            // typed, without the trailing-punctuation trimming the generic version applies.
            var seq = await Session.Tokenizer.Split(history);
            var pred = await Session.Predictor.GetPredictions(seq, context, filter, capitalizationHint);

            // SwiftKey keeps a memory of the previous session, it creates a crash when user attempts to correct the
            // their previous session, by disposing them we can avoid that crash from happening.
            seq?.Dispose();
            filter?.Dispose();

            return pred.Where(p => !string.IsNullOrEmpty(p.Prediction) && !char.IsPunctuation(p.Prediction[0])).ToList();
        }
    }
}
