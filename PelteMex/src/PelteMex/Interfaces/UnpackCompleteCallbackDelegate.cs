/*
 * Callback with no arguments and no result.
 */
namespace PelteMex.Interfaces;

public delegate void UnpackCompleteCallbackDelegate();
