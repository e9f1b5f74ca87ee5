// Stand-in for the prediction SDK: the counts of one model, read from and written to a
// tab-separated file of "word<TAB>count" and "word word<TAB>count" lines.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PredictionSdk
{
    internal class NGramModel
    {
        /// <summary>The model file in a model folder.</summary>
        public const string FileName = "ngrams.tsv";

        /// <summary>Keys are words and "previous word" pairs; case does not matter, the first spelling is kept.</summary>
        private readonly Dictionary<string, int> _counts = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        /// <summary>A missing file gives an empty model.</summary>
        public static NGramModel Read(string path)
        {
            var model = new NGramModel();
            if (File.Exists(path))
            {
                foreach (var fields in File.ReadLines(path).Select(line => line.Split('\t')))
                {
                    if (fields.Length == 2 && int.TryParse(fields[1], out int count))
                    {
                        model.Add(fields[0], count);
                    }
                }
            }
            return model;
        }

        public IEnumerable<string> Words => _counts.Keys.Where(key => key.IndexOf(' ') < 0);

        public int Count(string ngram) => _counts.TryGetValue(ngram, out int count) ? count : 0;

        public void Add(string ngram, int count) => _counts[ngram] = Count(ngram) + count;

        public void Write(string path) => File.WriteAllLines(path, _counts.Select(kv => kv.Key + "\t" + kv.Value));
    }
}
