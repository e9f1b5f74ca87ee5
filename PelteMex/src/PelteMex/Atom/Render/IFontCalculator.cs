/*
 * Font metrics: the height of a font description, the default font, and the point size from
 * family, size, style and graphics unit.
 */
namespace PelteMex.Atom.Render;

public interface IFontCalculator
{
    float GetHeight(FontDescr fontDescr);

    FontDescr GetDefaultFont();

    float GetPointSize(string familyName, float size, Common.Base.DataTypes.AtomFontStyle fontStyle, AtlasCore.Refactor.RubiconRefactorInterfaces.AtomGraphicsUnit graphicsUnit);
}
