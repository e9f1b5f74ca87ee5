// Stand-in for the prediction SDK: splits text into word tokens and one-character punctuation
// tokens.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Briteza.Prediction.SwiftKey;

namespace PredictionSdk
{
    internal class NGramTokenizer : ITokenizer
    {
        private static readonly Regex TokenPattern = new Regex(@"[\p{L}\p{N}]+(?:'[\p{L}\p{N}]+)*|\S");

        internal static List<string> Tokens(string text) =>
            TokenPattern.Matches(text ?? string.Empty).Select(match => match.Value).ToList();

        internal static bool IsWord(string token) => char.IsLetterOrDigit(token[0]);

        public Task<ISequence> Split(string value) => Task.FromResult<ISequence>(new Sequence(Tokens(value)));

        /// <summary>
        /// A word that the text ends in is the current word; the context is at most contextSize
        /// tokens before it.
        /// </summary>
        public Task<IContextCurrentWord> SplitContextCurrentWord(string value, int contextSize, bool atStartOfMessage)
        {
            var tokens = Tokens(value);
            string currentWord = string.Empty;
            if (tokens.Count > 0 && !char.IsWhiteSpace(value[^1]) && IsWord(tokens[^1]))
            {
                currentWord = tokens[^1];
                tokens.RemoveAt(tokens.Count - 1);
            }
            var context = tokens.Skip(Math.Max(0, tokens.Count - contextSize)).ToList();
            return Task.FromResult<IContextCurrentWord>(new ContextCurrentWord(context, currentWord));
        }
    }
}
