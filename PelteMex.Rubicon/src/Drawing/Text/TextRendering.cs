using PelteMex.Atom;
using PelteMex.Atom.Render;
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Drawing.Text
{
    /// <summary>
    /// Connects the engine's text layout to the host's text measurement: registers the font
    /// calculator, the text content renderer and the chunk renderers, all measuring through
    /// the given service. Called once when the app registers its measurement service.
    /// </summary>
    public static class TextRendering
    {
        public static ITextMeasurementService Service { get; private set; }

        public static void Register(ITextMeasurementService service)
        {
            bool first = Service == null;
            Service = service;
            if (!first)
            {
                return;
            }

            FontCalculatorFactory.Register<FontCalculator>();
            TextContentRendererFactory.Register<TextContentRenderer>();
            foreach (var chunkType in new[]
            {
                typeof(TextChunk), typeof(EndOfParaChunk), typeof(SymButtonChunk), typeof(SlotButtonChunk), typeof(SlotChunk),
                typeof(SoundChunk), typeof(SilenceChunk), typeof(SpeechStyleChunk), typeof(SpeechEffectChunk), typeof(CodeChunk),
                typeof(TabChunk), typeof(KeyChunk), typeof(ImageChunk), typeof(AtomChunk),
            })
            {
                ContentChunkRendererFactory.Register(chunkType, typeof(ChunkRenderer));
            }
        }
    }
}
