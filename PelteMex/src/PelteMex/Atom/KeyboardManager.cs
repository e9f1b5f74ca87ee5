namespace PelteMex.Atom;

#region Public Enums
/// <summary>
/// Which on-screen keyboard layout to request for a text field.
/// </summary>
public enum KeyboardIntent
{
    Text,
    RichText,
    Number,
    Internet,
    Phone,
    Datetime,
    None
}

public enum KeyboardResult
{
    SetText,      //Set text and close
    SubmitText,   //Insert text and close
    IgnoreText,   //Do not touch text and close
}
#endregion
