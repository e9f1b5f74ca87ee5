// Stand-in for the prediction SDK: counts the words and word pairs of what the user wrote into the
// dynamic model and writes it to the dynamic model folder.
using System.Threading.Tasks;
using Briteza.Prediction.SwiftKey;

namespace PredictionSdk
{
    internal class NGramTrainer : ITrainer
    {
        private readonly NGramSession _session;

        public NGramTrainer(NGramSession session) => _session = session;

        public Task AddSequence(ISequence sequence)
        {
            var tokens = ((Sequence)sequence).Tokens;
            lock (_session.Lock)
            {
                for (int i = 0; i < tokens.Count; i++)
                {
                    if (NGramTokenizer.IsWord(tokens[i]))
                    {
                        _session.Dynamic.Add(tokens[i], 1);
                        if (i > 0 && NGramTokenizer.IsWord(tokens[i - 1]))
                        {
                            _session.Dynamic.Add(tokens[i - 1] + " " + tokens[i], 1);
                        }
                    }
                }
            }
            return Task.CompletedTask;
        }

        /// <summary>There is one learned model, so every selector selects it.</summary>
        public Task AddSequence(ISequence sequence, ITagSelector selector) => AddSequence(sequence);

        /// <summary>False when no dynamic model set was loaded.</summary>
        public Task<bool> Write()
        {
            lock (_session.Lock)
            {
                if (_session.DynamicFilePath == null)
                {
                    return Task.FromResult(false);
                }
                _session.Dynamic.Write(_session.DynamicFilePath);
            }
            return Task.FromResult(true);
        }
    }
}
