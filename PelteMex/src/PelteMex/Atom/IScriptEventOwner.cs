namespace PelteMex.Atom;

using ProjectSys;

/// <summary>
/// All atoms or other objects that can have event scripts attached should implement this interface.
/// </summary>
public interface IScriptEventOwner
{
    /// <summary>
    /// The owner's name, usable for locating it from script.
    /// </summary>
    string Name { get; }

    /// <summary>
    /// Returns a friendly name to use for Scripted Event related UI.
    /// </summary>
    string FriendlyObjectName { get; }
        
    /// <summary>
    /// Holds a reference to the ScriptEvents object associated with the IScriptEventOwner.
    /// </summary>
    ScriptEvents Events { get; }

    /// <summary>
    /// Specifies which event types are supported by this object.
    /// </summary>
    ScriptEventType SupportedEventTypes { get; }

    /// <summary>
    /// Specifies the default event associated with this object. eg.- For buttons its Selected, for slots its Scanned.
    /// </summary>
    ScriptEventType DefaultEventType { get; }

    /// <summary>
    /// Project folder containing this atom. Ownership is handed off to caller. Caller is responsible for doing Dispose.
    /// </summary>
    MpsFolder ProjectFolder { get; }

    /// <summary>
    /// Returns a string representing a JScript object reference to this event owner.
    /// </summary>
    string GetRefPath();
}
