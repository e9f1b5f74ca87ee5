/*
 * Symbolate settings an object exposes: symbol height, top or bottom placement, equal widths,
 * which words and the word list, and further properties.
 */
namespace PelteMex.Interfaces;

using System.Collections.Generic;
using PelteMex.LWData;

public enum SymbolateLocation
{
    OnTop,
    OnBottom,
}

public interface IAtomSymbolatable
{
    int SymbolateHgt { get; set; }
    SymbolateLocation SymbolateLoc { get; set; }
    bool SymbolateAllSameWidth { get; set; }
    SymbolateWordType SymbolateWhat { get; set; }
    List<string> SymbolateWords { get; set; }
    SymbolateProperties SymbolateProps { get; set; }
}
