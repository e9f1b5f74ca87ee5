/*
 * A value-style key for a text measurement made of the text and a font. Two requests with the same
 * text and equal fonts compare equal and produce the same hash code, so they can serve as
 * dictionary or cache keys.
 */
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using System;
using System.Collections.Generic;

namespace PelteMex.Rubicon.Rubicon
{
    public class TextMeasureRequest : IEquatable<TextMeasureRequest>
    {
        public string Text { get; }
        public AtomFont Font { get; }

        public TextMeasureRequest(string text, AtomFont font)
        {
            Text = text;
            // Stores a new AtomFont built from the argument instead of the caller's instance, so
            // the request keeps its own font object.
            Font = new AtomFont(font);
        }

        public override bool Equals(object obj) => Equals(obj as TextMeasureRequest);
        
        public bool Equals(TextMeasureRequest other) =>
            other != null &&
                Text == other.Text &&
                EqualityComparer<AtomFont>.Default.Equals(Font, other.Font);

        /// <summary>
        /// Combines the text hash and the font hash, so equal requests always hash alike, as Equals
        /// requires.
        /// </summary>
        public override int GetHashCode() => (unchecked(-235153218 * -1521134295) + EqualityComparer<string>.Default.GetHashCode(Text)) * -1521134295 + EqualityComparer<AtomFont>.Default.GetHashCode(Font);

        public override string ToString() => $"{Font}, {Text}";
    }
}
