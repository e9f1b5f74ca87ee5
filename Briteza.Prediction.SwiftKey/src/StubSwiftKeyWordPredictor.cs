/*
 * Stands in for the SwiftKey engine when no SDK is available. StubSwiftKeyWordPredictor answers
 * prediction, punctuation and sentence-start requests at once with an empty list or false.
 * StubSwiftKey hands out completed tasks that wrap do-nothing objects. A StubSwiftKey session only
 * gets its trainer, tokenizer and predictor when Load is called, so CreateSession must be followed
 * by Load before those properties are read. The stub predictor always yields the single entry
 * "StubPrediction", which lets the real predictor classes run end to end without model files.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Briteza.Prediction.SwiftKey.Interop;

namespace Briteza.Prediction.SwiftKey
{
    /// <summary>
    /// Stub Implementation of a SwiftKeyWordPredictor.
    /// </summary>
    public class StubSwiftKeyWordPredictor : ISwiftKeyWordPredictor
    {
        #region Fields

        #endregion Fields

        /// <summary>
        /// Zero, so callers asking how many predictions can be fetched with no context are told
        /// none.
        /// </summary>
        public int MaxPredictionsRetrievableWithNoContext => 0;

        public string EngineUid
        {
            get
            {
                // Reports the real engine's UID, so a stub predictor is attributed to
                // SwiftKeyPredictionEngine just like a working one.
                return SwiftKeyPredictionEngine.Uid;
            }
        }
        #region Methods

        /// <inheritdoc />
        public void GetPredictions(string history, string context, string separator, int numPredictions, Action<IReadOnlyList<string>> predictionsAction)
        {
            // The callback runs synchronously on the calling thread with an empty list, and a null
            // callback is simply skipped. The other two overloads behave the same way.
            predictionsAction?.Invoke(Enumerable.Empty<string>().ToList());
        }

        /// <inheritdoc />
        public void GetPredictions(string history, string context, string separator, int numPredictions, Action<IReadOnlyList<string>> predictionsAction, CapitalizationHint capitalizationHint)
        {
            predictionsAction?.Invoke(Enumerable.Empty<string>().ToList());
        }

        /// <inheritdoc />
        public void GetPredictions(string sentenceContext, string wordContext, int numPredictions, Action<IReadOnlyList<string>> predictionsAction)
        {
            predictionsAction?.Invoke(Enumerable.Empty<string>().ToList());
        }

        public void GetPunctuatorActions(string existing, string added, string predicted, Action<IEnumerable<PunctuatorAction>> callback)
        {
            // Answers with no punctuator actions, synchronously, and ignores all three strings.
            callback?.Invoke(Enumerable.Empty<PunctuatorAction>().ToList());
        }

        public void IsSentenceInitial(string context, Action<bool> callback)
        {
            // Always reports that the context is not at a sentence start, whatever text is passed.
            callback?.Invoke(false);
        }

        /// <inheritdoc/>
        public void Dispose()
        {
        }

        /// <inheritdoc />
        public void UpdateDynamicModel(string sequenceText) { }

        #endregion Methods
    }

    /// <summary>
    /// Stub Implementation of the SwiftKey Sdk.
    /// </summary>
    public class StubSwiftKey : ISwiftKeySdk
    {
        /// <inheritdoc/>
        public System.Threading.Tasks.Task<ISession> CreateSession(string license)
        {
            // Returns an already completed task, so awaiting callers continue without yielding;
            // the license string is not examined.
            return System.Threading.Tasks.Task.FromResult((ISession)new StubSession());
        }

        /// <inheritdoc/>
        public System.Threading.Tasks.Task<IModelSetDescription> CreateModelSetDescription(string filePath)
        {
            // Every model set request, static here and dynamic below, yields a fresh do-nothing
            // description regardless of the path.
            return System.Threading.Tasks.Task.FromResult((IModelSetDescription)new StubModelSetDescription());
        }

        /// <inheritdoc/>
        public System.Threading.Tasks.Task<IModelSetDescription> CreateDynamicModelSetDescription(string filePath, int ngramOrder, string[] tags = null, DynamicModelType modelType = DynamicModelType.PrimaryDynamicModel)
        {
            return System.Threading.Tasks.Task.FromResult((IModelSetDescription)new StubModelSetDescription());
        }

        /// <inheritdoc/>
        public System.Threading.Tasks.Task<ITagSelector> CreateAllModelsTagSelector()
        {
            return System.Threading.Tasks.Task.FromResult((ITagSelector)new StubTagSelector());
        }

        /// <inheritdoc/>
        public System.Threading.Tasks.Task<IResultsFilter> CreateResultsFilter(
            int total,
            CapitalizationHint capitalizationHint,
            VerbatimMode verbatimMode = VerbatimMode.Enabled,
            PredictionMode predictionMode = PredictionMode.CurrentWordPredict,
            CorrectionMode correctionMode = CorrectionMode.Default,
            PredictionSearchType searchType = PredictionSearchType.Normal)
        {
            // All filter settings are ignored, and the returned filter carries no state.
            return System.Threading.Tasks.Task.FromResult((IResultsFilter)new StubResultsFilter());
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            // do nothing
        }

        #region Nested Types

        /// <summary>
        /// A session whose Trainer, Tokenizer and Predictor stay null until Load assigns them.
        /// </summary>
        private class StubSession : ISession
        {
            /// <inheritdoc/>
            public ITrainer Trainer { get; private set; }

            /// <inheritdoc/>
            public ITokenizer Tokenizer { get; private set; }

            /// <inheritdoc/>
            public IPredictor Predictor { get; private set; }

            /// <inheritdoc />
            public IPunctuator Punctuator { get; }

            /// <inheritdoc />
            public ISentenceSegmenter SentenceSegmenter { get; }

            public System.Threading.Tasks.Task<bool> Load(IModelSetDescription description)
            {
                // Load replaces all three helpers on each call. Loading a second model set, as
                // LoadModels does for static then dynamic, therefore swaps in new stub instances
                // rather than adding to them.
                this.Trainer = new StubTrainer();
                this.Tokenizer = new StubTokenizer();
                this.Predictor = new StubPredictor();
                // Reports success whatever description is supplied.
                return System.Threading.Tasks.Task.FromResult(true);
            }

            public System.Threading.Tasks.Task EnableStochasticTokenization(bool enable)
            {
                // A completed Task is returned; the false result is not visible through the
                // non-generic Task return type.
                return System.Threading.Tasks.Task.FromResult(false);
            }

            public void Dispose()
            {
                // do nothing
            }

            private class StubTrainer : ITrainer
            {
                public System.Threading.Tasks.Task AddSequence(ISequence sequence)
                {
                    // Training is a no-op that completes immediately, and the sequence and
                    // selector are ignored.
                    return System.Threading.Tasks.Task.FromResult(false);
                }

                public System.Threading.Tasks.Task AddSequence(ISequence sequence, ITagSelector selector)
                {
                    return System.Threading.Tasks.Task.FromResult(false);
                }

                public System.Threading.Tasks.Task<bool> Write()
                {
                    // Write reports false, which CreateAsync and UpdateDynamicModel treat as a
                    // failed write and send to their logging branch.
                    return System.Threading.Tasks.Task.FromResult(false);
                }
            }

            private class StubTokenizer : ITokenizer
            {
                public System.Threading.Tasks.Task<ISequence> Split(string value)
                {
                    // Any input, including null or empty text, yields the same kind of empty
                    // sequence object.
                    return System.Threading.Tasks.Task.FromResult((ISequence)new StubSequence());
                }

                public System.Threading.Tasks.Task<IContextCurrentWord> SplitContextCurrentWord(string value, int contextSize, bool atStartOfMessage)
                {
                    return System.Threading.Tasks.Task.FromResult((IContextCurrentWord)new StubContextCurrentWord());
                }

                private class StubSequence : ISequence
                {
                    public void Dispose()
                    {
                    }
                }

                private class StubContextCurrentWord : IContextCurrentWord
                {
                    public void Dispose()
                    {
                    }
                }
            }

            private class StubPredictor : IPredictor
            {
                public System.Threading.Tasks.Task<IPrediction[]> GetPredictions(IContextCurrentWord context, IResultsFilter filter)
                {
                    // Each call returns a one-element array holding a new StubPrediction, whatever
                    // context and filter are given.
                    return System.Threading.Tasks.Task.FromResult(new[] { new StubPrediction() as IPrediction });
                }

                public System.Threading.Tasks.Task<IPrediction[]> GetPredictions(ISequence history, string context, IResultsFilter filter, CapitalizationHint capitalizationHint)
                {
                    return System.Threading.Tasks.Task.FromResult(new[] { new StubPrediction() as IPrediction });
                }

                private class StubPrediction : IPrediction
                {
                    public int Size
                    {
                        get
                        {
                            // Fixed size of 1 to match the single prediction.
                            return 1;
                        }
                    }

                    public string Prediction
                    {
                        get
                        {
                            // Fixed text that starts with a letter, so the predictors' filters
                            // that drop entries beginning with punctuation keep it.
                            return "StubPrediction";
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Descriptions, tag selectors and results filters are empty disposable markers; disposing
        /// them releases nothing.
        /// </summary>
        private class StubModelSetDescription : IModelSetDescription
        {
            /// <inheritdoc/>
            public void Dispose()
            {
                // do nothing
            }
        }

        private class StubTagSelector : ITagSelector
        {
            /// <inheritdoc/>
            public void Dispose()
            {
                // do nothing
            }
        }

        private class StubResultsFilter : IResultsFilter
        {
            /// <inheritdoc/>
            public void Dispose()
            {
                // do nothing
            }
        }
        #endregion Nested Types
    }
}
