/*
 * System dialog for one misspelt word. It is given the word, its sentence, suggestions, the main
 * and message windows, and flags for a Stop button and symbols.
 */
using System.Collections.Generic;
using PelteMex.Interfaces;

namespace PelteMex.Atom;

public interface ISpellCheckDialog : IAtomSystemDialog
{
    void InitializeDialog(MainWindow targetMainWnd, MessageWindow msgWnd, string badWord, string badSentence, bool showStop, bool suppressSyms, List<string> suggestions);
}
