using System;
using PelteMex.AseCore.Ast;
using PelteMex.AseCore.Engine;
using PelteMex.AseCore.Compiler;
using PelteMex.Core;
using ProjectSys;
using System.Xml.XPath;

namespace PelteMex.Atom
{
    /// <summary>
    /// Object for event setting
    /// </summary>
    public class EventObjectSetting
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="type">EventObjectType to be used</param>
        /// <param name="value">Value to set</param>
        public EventObjectSetting(EventObjectType type, Object value)
        {
            // Value is stored untyped; how it is read depends on Type.
            Type = type;
            Value = value;
        } 

        /// <summary>
        /// Variable for event type
        /// </summary>
        public EventObjectType Type;

        /// <summary>
        /// Variable for value to set
        /// </summary>
        public object Value;
    }

    /// <summary>
    /// Object for the event queue solely based on its purpose for AtomMappings in Conversations
    /// </summary>
    public class EventQueueItem
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="atomEvent">Event</param>
        /// <param name="settings">Settings of event</param>
        public EventQueueItem(ScriptEvent atomEvent, EventObjectSetting[] settings)
        {
            // The settings array is kept by reference, not copied.
            Event = atomEvent;
            Settings = settings;
        }

        /// <summary>
        /// The ScriptEvent to set
        /// </summary>
        public ScriptEvent Event;

        /// <summary>
        /// An Array of EventObjectSettings for mapping on ScriptEvents
        /// </summary>
        public EventObjectSetting[] Settings;
    }
}
