/*
 * Titan constants shared across the converter: a transparency colour value and a format marker
 * string.
 */
namespace PelteMex.TitanConverter
{
    public static class Titan
    {
        public const uint TransparencyColor = 0xFF000001;

        public const string FormatMarker = "<@C>";
    };
}
