// Stand-in for the prediction SDK: the punctuation actions for inserting a word or a mark. The
// rules file lists the marks, one a line, that join the word before them and take a space after.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Briteza.Prediction.SwiftKey;

namespace PredictionSdk
{
    internal class NGramPunctuator : IPunctuator
    {
        private readonly HashSet<string> _joiningMarks = new HashSet<string>();

        /// <summary>
        /// What is inserted is the prediction, or the added text when there is none. An empty
        /// buffer gets dumb mode: the text goes in as it is.
        /// </summary>
        public Task<IEnumerable<PunctuatorAction>> GetPunctuatorActions(string existing, string added, string prediction)
        {
            var actions = new List<PunctuatorAction>();
            if (string.IsNullOrEmpty(existing))
            {
                actions.Add(PunctuatorAction.DumbMode);
                return Task.FromResult<IEnumerable<PunctuatorAction>>(actions);
            }
            string inserted = string.IsNullOrEmpty(prediction) ? added ?? string.Empty : prediction;
            bool joins = _joiningMarks.Contains(inserted);
            if (joins && char.IsWhiteSpace(existing[^1]))
            {
                actions.Add(PunctuatorAction.Backspace);
            }
            actions.Add(PunctuatorAction.InsPrediction);
            if (joins || (inserted.Length > 0 && char.IsLetterOrDigit(inserted[^1])))
            {
                actions.Add(PunctuatorAction.InsSpace);
            }
            return Task.FromResult<IEnumerable<PunctuatorAction>>(actions);
        }

        public Task<bool> AddRulesFromFile(string fileName)
        {
            if (!File.Exists(fileName))
            {
                return Task.FromResult(false);
            }
            _joiningMarks.UnionWith(File.ReadLines(fileName).Select(line => line.Trim()).Where(mark => mark.Length > 0));
            return Task.FromResult(true);
        }
    }
}
