using PelteMex.Atom;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;
using PelteMex.Rubicon.Infrastructure;
using PelteMex.Rubicon.Rubicon;
using System;
using System.Threading.Tasks;

namespace PelteMex.Rubicon.Input
{
    /// <summary>
    /// Marking the class as RubiconObjectProxyable is required as it applies to rest of the interface. Adding it here saves us from
    /// tagging each method.
    /// </summary>
    [RubiconObjectProxyable]
    public interface IInputInterface
    {
        /// <summary>
        /// A method to handle input from drag and drop operations.
        /// </summary>
        Task DragDrop(MouseEvent e, DragItem dragItem);

        /// <summary>
        /// A method to handle input from drag and drop operations.
        /// </summary>
        Task DragEnter(MouseEvent e, DragItem dragItem);

        /// <summary>
        /// A method to handle input from drag and drop operations.
        /// </summary>
        Task DragLeave(MouseEvent e, DragItem dragItem);

        /// <summary>
        /// A method to handle input from drag and drop operations.
        /// </summary>
        Task DragOver(MouseEvent e, DragItem dragItem);

        /// <summary>
        /// A method built to being feeding keyboard data into the input interface.  Should be coming from unmanaged code.
        /// In the future this it may be an intermediate method that creates a structure that is passed to internal methods.
        /// It may even replace it.
        /// </summary>
        void KeyDown(KeyboardEvent e);
        
        /// <summary>
        /// A method built to being feeding keyboard data into the input interface.  Should be coming from unmanaged code.
        /// In the future this it may be an intermediate method that creates a structure that is passed to internal methods.
        /// It may even replace it.
        /// </summary>
        void KeyUp(KeyboardEvent e);

        /// <summary>
        /// A method built to being feeding mouse button data into the input interface.  Should be coming from unmanaged code.
        /// In the future this it may be an intermediate method that creates a structure that is passed to internal methods.
        /// It may even replace it.
        /// </summary>
        void MouseDoubleClick(MouseEvent e);

        /// <summary>
        /// A method built to being feeding mouse button data into the input interface.  Should be coming from unmanaged code.
        /// In the future this it may be an intermediate method that creates a structure that is passed to internal methods.
        /// It may even replace it.
        /// </summary>
        void MouseDown(MouseEvent e);

        /// <summary>
        /// A method built to being feeding mouse button data into the input interface.  Should be coming from unmanaged code.
        /// In the future this it may be an intermediate method that creates a structure that is passed to internal methods.
        /// It may even replace it.
        /// </summary>
        void MouseMove(MouseEvent e);

        /// <summary>
        /// Wheel input arrives in its own event type, separate from button events.
        /// </summary>
        void MouseScrollWheel(MouseWheelEvent e);

        /// <summary>
        /// A method built to being feeding mouse button data into the input interface.  Should be coming from unmanaged code.
        /// In the future this it may be an intermediate method that creates a structure that is passed to internal methods.
        /// It may even replace it.
        /// </summary>
        void MouseUp(MouseEvent e);

        /// <summary>
        /// A method built to being feeding mouse button data into the input interface.  Should be coming from unmanaged code.
        /// In the future this it may be an intermediate method that creates a structure that is passed to internal methods.
        /// It may even replace it.
        /// </summary>
        void SysButtonDown(SysButton e);

        /// <summary>
        /// A method built to being feeding mouse button data into the input interface.  Should be coming from unmanaged code.
        /// In the future this it may be an intermediate method that creates a structure that is passed to internal methods.
        /// It may even replace it.
        /// </summary>
        void SysButtonUp(SysButton e);

        /// <summary>
        /// Key state updates still pass through while input is suspended.
        /// </summary>
        void UpdateKeyState(KeyStateEvent e);

        /// <summary>
        /// Used to supress all input messages.  Does not affect key state messages.
        /// </summary>
        void SuspendInput();

        /// <summary>
        /// Used to resume input after a suspend call.
        /// </summary>
        void ResumeInput();

        /// <summary>
        /// Get the current input method being used
        /// </summary>
        InputMethod CurrentInputMethod { get; }

        /// <summary>
        /// Event hook up to report changes in the input method (Pointer versus Scanner)
        /// </summary>
        Action<InputMethod> InputMethodChanged { get; set; }
    }
}
