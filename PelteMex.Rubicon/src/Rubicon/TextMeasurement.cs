/*
 * Text metrics as floats: height, width, ascent and descent. The parameterless constructor leaves
 * all four at zero. The other constructor takes height first and then width, so arguments are easy
 * to swap by mistake.
 */
namespace PelteMex.Rubicon.Rubicon
{
    public class TextMeasurement
    {
        public TextMeasurement() { }
        public TextMeasurement(float height, float width, float ascent, float descent)
        {
            Height = height;
            Width = width;
            Ascent = ascent;
            Descent = descent;
        }

        public float Height { get; set; }
        public float Width { get; set; }
        public float Ascent { get; set; }
        public float Descent { get; set; }
    }
}
