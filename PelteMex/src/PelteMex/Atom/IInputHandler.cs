/*
 * Receives pointer, keyboard, drag-and-drop and system-button events. InputMethod forwards its
 * selections to a handler of this type through OnSelect.
 */
namespace PelteMex.Atom;

using System;
using PelteMex.AtlasCore.Base.Input;

public interface IInputHandler
{
    void OnMouseDown(MouseEventArgs e);
    void OnMouseMove(MouseEventArgs e);
    void OnMouseUp(MouseEventArgs e);
    void OnMouseDoubleClick(MouseEventArgs e);
    void OnMouseWheel(MouseEventArgs e);
    /// <summary>
    /// InputMethod.DoSelection sends one selection as two calls: a Down and then an Up, each with
    /// the item's atom and identifier.
    /// </summary>
    void OnSelect(OnSelectType type, Atom? selected, int id, MouseEventArgs e);
    void OnKeyDown(KeyEventArgs e);
    void OnKeyUp(KeyEventArgs e);
    void OnKeyPress(KeyPressEventArgs e);
    void OnDragEnter(DragEventArgs e);
    void OnDragOver(DragEventArgs e);
    void OnDragDrop(DragEventArgs e);
    void OnDragLeave(EventArgs e);
    void OnSysButtonDown(SysButton eBtn);
    void OnSysButtonUp(SysButton eBtn);
}
