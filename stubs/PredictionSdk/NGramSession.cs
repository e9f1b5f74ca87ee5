// Stand-in for the prediction SDK: a session holding the static model, the learned (dynamic)
// model and the parts that work on them.
using System.IO;
using System.Threading.Tasks;
using Briteza.Prediction.SwiftKey;

namespace PredictionSdk
{
    internal class NGramSession : ISession
    {
        public NGramSession()
        {
            Trainer = new NGramTrainer(this);
            Tokenizer = new NGramTokenizer();
            Predictor = new NGramPredictor(this);
            Punctuator = new NGramPunctuator();
            SentenceSegmenter = new NGramSentenceSegmenter();
        }

        /// <summary>Guards the models: training runs beside prediction.</summary>
        internal object Lock { get; } = new object();

        internal NGramModel Static { get; private set; } = new NGramModel();

        internal NGramModel Dynamic { get; private set; } = new NGramModel();

        /// <summary>Where the trainer writes the learned counts; null until a dynamic model set is loaded.</summary>
        internal string DynamicFilePath { get; private set; }

        public ITrainer Trainer { get; }

        public ITokenizer Tokenizer { get; }

        public IPredictor Predictor { get; }

        public IPunctuator Punctuator { get; }

        public ISentenceSegmenter SentenceSegmenter { get; }

        /// <summary>
        /// A static set needs its model file; a dynamic set starts empty when nothing was learned yet.
        /// </summary>
        public Task<bool> Load(IModelSetDescription description)
        {
            var set = (ModelSetDescription)description;
            string file = Path.Combine(set.Path, NGramModel.FileName);
            lock (Lock)
            {
                if (set.IsDynamic)
                {
                    Dynamic = NGramModel.Read(file);
                    DynamicFilePath = file;
                }
                else if (File.Exists(file))
                {
                    Static = NGramModel.Read(file);
                }
                else
                {
                    return Task.FromResult(false);
                }
            }
            return Task.FromResult(true);
        }

        /// <summary>Tokenization here is never stochastic.</summary>
        public Task EnableStochasticTokenization(bool enable) => Task.CompletedTask;

        public void Dispose()
        {
        }
    }
}
