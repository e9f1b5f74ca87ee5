using System.Threading.Tasks;

namespace PelteMex.Interfaces;

/// <summary>
/// None is zero so an unset result is not read as a user choice.
/// </summary>
public enum DialogReturn
{
    None = 0,
    Ok,
    Cancel,
    Abort,
    Retry,
    Ignore,
    Yes,
    No,
    Button1,
    Button2,
    Button3,
    SystemClose,
    YesToAll,
    NoToAll,
    CANCEL = Cancel,
    NO = No
}

/// <summary>
/// All system dialogs need to implement these methods for proper handling by IMainWindow.
/// </summary>
public interface IAtomSystemDialog : IAtom
{
    /// <summary>
    /// Completes with the button the user chose once the dialog closes.
    /// </summary>
    Task<DialogReturn> ShowDlg();

    /// <summary>
    /// Bit flags naming the products this dialog is for.
    /// </summary>
    ProductType AppliesToProductType { get; }
}
