// Stand-in for the prediction SDK: ranks the words that start with the current word by how often
// they follow the previous word, then by how often they occur, static and learned counts added.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Briteza.Prediction.SwiftKey;

namespace PredictionSdk
{
    internal class NGramPredictor : IPredictor
    {
        private readonly NGramSession _session;

        public NGramPredictor(NGramSession session) => _session = session;

        public Task<IPrediction[]> GetPredictions(IContextCurrentWord context, IResultsFilter filter)
        {
            var words = (ContextCurrentWord)context;
            var results = (ResultsFilter)filter;
            return Task.FromResult(Predict(words.Context, words.CurrentWord, results.Total, results.CapitalizationHint));
        }

        public Task<IPrediction[]> GetPredictions(ISequence history, string context, IResultsFilter filter, CapitalizationHint capitalizationHint)
        {
            return Task.FromResult(Predict(((Sequence)history).Tokens, context ?? string.Empty, ((ResultsFilter)filter).Total, capitalizationHint));
        }

        private IPrediction[] Predict(IReadOnlyList<string> context, string currentWord, int total, CapitalizationHint capitalizationHint)
        {
            // Punctuation before the current word leaves no previous word.
            string previous = context.Count > 0 && NGramTokenizer.IsWord(context[^1]) ? context[^1] + " " : null;
            lock (_session.Lock)
            {
                int Count(string ngram) => _session.Static.Count(ngram) + _session.Dynamic.Count(ngram);
                return _session.Static.Words.Concat(_session.Dynamic.Words)
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .Where(word => word.StartsWith(currentWord, StringComparison.OrdinalIgnoreCase))
                    .OrderByDescending(word => previous == null ? 0 : Count(previous + word))
                    .ThenByDescending(Count)
                    .ThenBy(word => word, StringComparer.Ordinal)
                    .Take(total)
                    .Select(word => (IPrediction)new WordPrediction(Capitalize(word, capitalizationHint), currentWord.Length))
                    .ToArray();
            }
        }

        /// <summary>Lower case leaves the model's spelling, so "I" stays "I".</summary>
        private static string Capitalize(string word, CapitalizationHint capitalizationHint)
        {
            switch (capitalizationHint)
            {
                case CapitalizationHint.InitialUpperCase:
                    return char.ToUpperInvariant(word[0]) + word.Substring(1);
                case CapitalizationHint.UpperCase:
                    return word.ToUpperInvariant();
                case CapitalizationHint.ForceLowerCase:
                    return word.ToLowerInvariant();
                default:
                    return word;
            }
        }
    }
}
