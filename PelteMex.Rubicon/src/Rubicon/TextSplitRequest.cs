/*
 * A request to split text so it fits a maximum width in a given font. It keeps a new AtomFont
 * built from the argument, not the caller's instance.
 */
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;

namespace PelteMex.Rubicon.Rubicon
{
    public class TextSplitRequest
    {
        public string Text { get; }
        public AtomFont Font { get; }
        public float MaxWidth { get; }

        public TextSplitRequest(string text, AtomFont font, float maxWidth)
        {
            Text = text;
            Font = new AtomFont(font);
            MaxWidth = maxWidth;
        }
    }
}
