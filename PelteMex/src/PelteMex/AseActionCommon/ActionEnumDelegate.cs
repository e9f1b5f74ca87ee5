namespace PelteMex.AseActionCommon
{
    /// <summary>
    /// Called by an IActionStore once for each action it lists, with what an AseAction is made of.
    /// </summary>
    public delegate void ActionEnumDelegate(string name, string description, string prototype, string uid,
        ActionCategory categories, ActionFlags flags, object dataTag);
}
