// Stand-in for the prediction SDK: a sentence starts at the start of the text and after ".", "!"
// or "?".
using System.Threading.Tasks;
using Briteza.Prediction.SwiftKey;

namespace PredictionSdk
{
    internal class NGramSentenceSegmenter : ISentenceSegmenter
    {
        public Task<bool> IsSentenceInitial(ISequence context)
        {
            var tokens = ((Sequence)context).Tokens;
            return Task.FromResult(tokens.Count == 0 || tokens[^1] is "." or "!" or "?");
        }
    }
}
