/*
 * Public snapshot of text formatting at the caret or selection. RichTextEditorInterface fills it
 * field by field from the message window's TextProperties and returns it from GetTextProps and
 * TextPropsChanged. Setting a property here has no effect on the editor.
 */
using System.Drawing;
using PelteMex.Core;

namespace PelteMex.Rubicon.RichText
{
    public class TextProps
    {
        public bool Bold { get; set; }

        public bool Italic { get; set; }

        public bool Underline { get; set; }

        public bool Strikeout { get; set; }

        public bool SpeechStyle { get; set; }

        public bool Symbolate { get; set; }

        public bool Slot { get; set; }

        public float FontSize { get; set; }

        public string FontName { get; set; }

        public HorizontalJust HorizontalJust { get; set; }

        public VerticalJust VerticalJust { get; set; }

        public bool HasBullet { get; set; }

        public char BulletChar { get; set; }

        public Color TextColor { get; set; }

        public Color TextBackgroundColor { get; set; }
    }
}
