/*
 * Text formatting types: font-style indexes, kinds of format change, and the set of properties a
 * run of text carries.
 */
namespace PelteMex.Atom;

using System.Drawing;

/// <summary>
/// Styles are sequential indexes from zero, not bits, so they cannot be combined.
/// </summary>
public enum TextFontStyle
{
    Bold = 0,
    Italic,
    Underline,
    Strikeout
}

/// <summary>
/// Change kinds are distinct bits, so one value can carry several: SetSize | SetColor = 34.
/// </summary>
public enum TextFormatChange
{
    ChangeSize = 1,
    SetSize    = 2,
    SetFace    = 4,
    AddStyle   = 8,
    RemoveStyle= 16,
    SetColor   = 32,
    SetBackgroundColor = 64
}

public struct TextProperties
{
    public bool _bold, _italic, _underline, _strikeout, _speechStyle, _symbolate, _slot;
    public float _fontSize;
    public string _fontName;
    public PelteMex.Core.HorizontalJust _hJust;
    public PelteMex.Core.VerticalJust _vJust;
    public bool _hasBullet;
    public char _bulletChar;
    public Color _textColor; 
    public Color _textBackgroundColor;
}
