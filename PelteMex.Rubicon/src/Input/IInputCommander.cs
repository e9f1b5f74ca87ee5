using PelteMex.Atom;

namespace PelteMex.Rubicon
{
    /// <summary>
    /// Commands the front end sends to the input side: switch presses, the scan menu, the window's
    /// layout and the virtual window's input method.
    /// </summary>
    public interface IInputCommander
    {
        void SysButtonDown(SysButton e);
        void SysButtonUp(SysButton e);
        string GetDeviceSwitch1Key();
        string GetDeviceSwitch2Key();
        void ToggleScanMenu(bool showBack, bool showReset, bool showCancel, int xPos, int yPos);
        void DoScanMenuBack();
        void DoScanMenuReset();
        void DoScanMenuCancel();
        void SetWindowLayout(int width, int height, int xPos, int yPos);
        void SetClientOffset(int menubarWidth, int titlebarHeight);
        void SetAtomScaleFactor(double scale);
        void ReloadInjectedScreenModelItems();
        void ClearInjectedScreenModel();
        void RemoveInjectedScreenModelItem(string externalId);
        void SetVirtualScreenModelModality(bool isModal);
        bool HasEyeTracker();
        void ReloadSettings();
        void SetVirtualWindowInputMethod(InputMethodType inputType);
    }
}
