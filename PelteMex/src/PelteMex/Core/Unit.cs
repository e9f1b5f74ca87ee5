/*
 * Holds a length with its unit and converts between units by going through pixels at 96 pixels per
 * inch. The arithmetic operators and the implicit double conversion all work in pixels, so results
 * come back as pixel Units whatever the inputs were.
 */
namespace PelteMex.Core
{
    public class Unit
    {
        private double _value;
        private UnitType _unitType;

        public double Value
        {
            get { return _value; }
            set { _value = value; }
        }

        public UnitType UnitType
        {
            get { return _unitType; }
            set { _unitType = value; }
        }

        public Unit(double value, UnitType type)
        {
            _value = value;
            _unitType = type;
        }

        /// <summary>
        /// Inches are 96 pixels, centimeters 96/2.54 (about 37.8), millimeters a tenth of that, and
        /// Printer a hundredth of an inch (0.96). Any other type counts as 1 pixel.
        /// </summary>
        public double GetPixelsPer(UnitType unitType)
        {
            switch (unitType)
            {
                case UnitType.Centimeters:
                    return GetPixelsPer(UnitType.Inches) / 2.54f;
                case UnitType.Millimeters:
                    return GetPixelsPer(UnitType.Centimeters) / 10.0f;
                case UnitType.Inches:
                    return 96.0f;
                case UnitType.Printer:
                    return GetPixelsPer(UnitType.Inches) / 100.0f;
                default: // UnitType.Pixels
                    return 1.0f;
            }
        }

        /// <summary>
        /// Scales to pixels and back: 8.5 inches is 816 pixels, which divided by about 37.8 gives
        /// about 21.59 centimeters.
        /// </summary>
        public Unit To(UnitType unitType)
        {
            double pix = _value * GetPixelsPer(_unitType);
            double translated = pix / GetPixelsPer(unitType);
            return new Unit(translated, unitType);
        }

        public static Unit operator +(Unit a, Unit b)
        {
            return new Unit(a.To(UnitType.Pixels).Value + b.To(UnitType.Pixels).Value, UnitType.Pixels);
        }

        public static Unit operator -(Unit a, Unit b)
        {
            return new Unit(a.To(UnitType.Pixels).Value - b.To(UnitType.Pixels).Value, UnitType.Pixels);
        }

        /// <summary>
        /// Both sides are converted to pixels first, so multiplying two 1-inch Units gives 9216,
        /// not 1.
        /// </summary>
        public static Unit operator *(Unit a, Unit b)
        {
            return new Unit(a.To(UnitType.Pixels).Value * b.To(UnitType.Pixels).Value, UnitType.Pixels);
        }

        public static Unit operator /(Unit a, Unit b)
        {
            return new Unit(a.To(UnitType.Pixels).Value / b.To(UnitType.Pixels).Value, UnitType.Pixels);
        }

        public static implicit operator double(Unit u)
        {
            return u.To(UnitType.Pixels).Value;
        }
    }
}
