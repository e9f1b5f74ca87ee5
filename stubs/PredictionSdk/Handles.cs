// Stand-in for the prediction SDK: the handles that its calls hand back and take.
using System.Collections.Generic;
using Briteza.Prediction.SwiftKey;

namespace PredictionSdk
{
    internal class Sequence : ISequence
    {
        public Sequence(IReadOnlyList<string> tokens) => Tokens = tokens;

        public IReadOnlyList<string> Tokens { get; }

        public void Dispose()
        {
        }
    }

    internal class ContextCurrentWord : IContextCurrentWord
    {
        public ContextCurrentWord(IReadOnlyList<string> context, string currentWord)
        {
            Context = context;
            CurrentWord = currentWord;
        }

        public IReadOnlyList<string> Context { get; }

        public string CurrentWord { get; }

        public void Dispose()
        {
        }
    }

    internal class ModelSetDescription : IModelSetDescription
    {
        public ModelSetDescription(string path, bool isDynamic)
        {
            Path = path;
            IsDynamic = isDynamic;
        }

        public string Path { get; }

        public bool IsDynamic { get; }

        public void Dispose()
        {
        }
    }

    internal class TagSelector : ITagSelector
    {
        public void Dispose()
        {
        }
    }

    internal class ResultsFilter : IResultsFilter
    {
        public ResultsFilter(int total, CapitalizationHint capitalizationHint)
        {
            Total = total;
            CapitalizationHint = capitalizationHint;
        }

        public int Total { get; }

        public CapitalizationHint CapitalizationHint { get; }

        public void Dispose()
        {
        }
    }

    internal class WordPrediction : IPrediction
    {
        public WordPrediction(string prediction, int size)
        {
            Prediction = prediction;
            Size = size;
        }

        public int Size { get; }

        public string Prediction { get; }
    }
}
