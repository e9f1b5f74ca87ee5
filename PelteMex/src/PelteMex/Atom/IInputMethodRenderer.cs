/*
 * Draws for an input method, given the main window, the highlight style and color, and the current
 * screen-model list.
 */
using System.Collections.Generic;

namespace PelteMex.Atom;

public interface IInputMethodRenderer
{
    void Draw(MainWindow mainWindow, HighlightInfo highlightInfo, List<IScreenModelItem> screenModel);
}
