// Stand-in for the prediction SDK that Briteza.Prediction.SwiftKey wraps (ISwiftKeySdk): a small word and word-pair
// (bigram) model read from the files that the engine extracts from "<lang>.zip". It checks no
// licence string.
using System.Threading.Tasks;
using Briteza.Prediction.SwiftKey;

namespace PredictionSdk
{
    /// <summary>
    /// Makes sessions and the handles they take. Holds nothing native, so Dispose has nothing to
    /// release.
    /// </summary>
    public class NGramSdk : ISwiftKeySdk
    {
        public Task<ISession> CreateSession(string license)
        {
            return Task.FromResult<ISession>(new NGramSession());
        }

        /// <summary>The path is the folder that holds the model file.</summary>
        public Task<IModelSetDescription> CreateModelSetDescription(string filePath)
        {
            return Task.FromResult<IModelSetDescription>(new ModelSetDescription(filePath, false));
        }

        /// <summary>The path is the folder where the learned counts are kept; the model is a bigram model whatever the order.</summary>
        public Task<IModelSetDescription> CreateDynamicModelSetDescription(string filePath, int ngramOrder, string[] tags = null, DynamicModelType modelType = DynamicModelType.PrimaryDynamicModel)
        {
            return Task.FromResult<IModelSetDescription>(new ModelSetDescription(filePath, true));
        }

        public Task<ITagSelector> CreateAllModelsTagSelector()
        {
            return Task.FromResult<ITagSelector>(new TagSelector());
        }

        public Task<IResultsFilter> CreateResultsFilter(int total, CapitalizationHint capitalizationHint = CapitalizationHint.LowerCase,
            VerbatimMode verbatimMode = VerbatimMode.Enabled, PredictionMode predictionMode = PredictionMode.CurrentWordPredict,
            CorrectionMode correctionMode = CorrectionMode.Default, PredictionSearchType searchType = PredictionSearchType.Normal)
        {
            return Task.FromResult<IResultsFilter>(new ResultsFilter(total, capitalizationHint));
        }

        public void Dispose()
        {
        }
    }
}
