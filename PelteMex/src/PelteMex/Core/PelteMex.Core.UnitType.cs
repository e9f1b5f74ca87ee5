namespace PelteMex.Core;

/// <summary>
/// Printer is a point of 1/72 inch, so 72 points equal one inch, about 2.54 centimeters.
/// </summary>
public enum UnitType
{
    /// <summary>
    /// US inches.
    /// </summary>
    Inches,

    /// <summary>
    /// Centimeter (10 millimeters).
    /// </summary>
    Centimeters,

    /// <summary>
    /// Millimeter.
    /// </summary>
    Millimeters,

    /// <summary>
    /// A device pixel (dot).
    /// </summary>
    Pixels,

    /// <summary>
    /// Printer's point (1/72 of an inch).
    /// </summary>
    Printer
}
