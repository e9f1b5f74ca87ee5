/*
 * Delegate that shows a dialog and returns its DialogReturn directly, not as a Task.
 */
namespace PelteMex.Interfaces;


public delegate DialogReturn ShowDialogDelegate();
