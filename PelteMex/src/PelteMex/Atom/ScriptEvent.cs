using System;
using System.Collections.Generic;
using System.Linq;
using PelteMex.AseCore.Ast;
using PelteMex.AseCore.Engine;
using PelteMex.AseCore.Compiler;
using PelteMex.Core;
using ProjectSys;
using System.Xml.XPath;
using System.Xml;

namespace PelteMex.Atom
{   
    /// <summary>
    /// Declares a simple named event associated with a name and script.
    /// </summary>
    public sealed class ScriptEvent : ICloneable
    {
        #region Fields and Properties
        /// <summary>
        /// Constant for Root Node when saving
        /// </summary>
        public const string XmlNode_Root = "event";

        /// <summary>
        /// Constant for string naming *this* object
        /// </summary>
        public const string ThisObjectName = "thisObject";

        /// <summary>
        /// Constant for string referring to the object being dragged
        /// </summary>
        public const string DragObjectName = "dragObject";

        /// <summary>
        /// Constant for string referring to the target object in the event of drag and drop
        /// </summary>
        public const string TargetObjectName = "targetObject";

        /// <summary>
        /// Constant for string “isMouse” that will return true if one of these events was the result of a mouse action.
        /// For instance, if a button is scanning and somewhere along the list of buttons moved onto a highlightable, like a button
        /// or a part of a scene (scenes are highlightable by pointing), then the highlight event will fire and this will be false.
        /// </summary>
        public const string IsMouseName = "isMouse";

        /// <summary>
        /// Constant for string “isHighlight” that will return true if the object participated in a highlight or scan, and false if not.
        /// An object can be sent a highlight event with a false value if another item in its container is highlighted and scanning linear
        /// goes into an object and then out of an object.  When it comes out of an object it receives a highlight event for not
        /// highlighted, but what you didn’t get was the highlight event when it was highlighted.
        /// </summary>
        public const string IsHighlightName = "isHighLight";

        /// <summary>
        /// Constant for string May be replaced with thisActivityName.  This is intended for use in arrival and departure events
        /// as a means to identify what activity the object belongs to.
        /// </summary>
        public const string ActivityNameName = "thisActivityName";

        ///<summary>
        ///Constant for string containging word list it
        ///</summary>
        public const string WordListIdName = "wordListId";

        ///<summary>
        ///Constant for string containging value 1
        ///</summary>
        public const string Value1Name = "value1";

        ///<summary>
        ///Constant for string containging value 2
        ///</summary>
        public const string Value2Name = "value2";

        ///<summary>
        ///Determines if event is 
        /// all drag events
        /// all target events
        /// all activity events
        ///</summary>
        public const ScriptEventType AllDragEventTypes = ScriptEventType.DragStart | ScriptEventType.DragEnter | ScriptEventType.DragLeave | ScriptEventType.DragDrop | ScriptEventType.DragCancel;
        /// <summary>
        /// The drag, target and activity masks group flag bits, so one AND tells whether a type
        /// belongs to the group.
        /// </summary>
        public const ScriptEventType AllTargetEventTypes = ScriptEventType.TargetStart | ScriptEventType.TargetEnter | ScriptEventType.TargetLeave | ScriptEventType.TargetAdd | ScriptEventType.TargetRemove | ScriptEventType.TargetCancel;
        public const ScriptEventType AllActivityEventTypes = ScriptEventType.ActivityOpen | ScriptEventType.ActivityClose;

        /// <summary>
        /// Type of event. When this ScriptEvent's type is not None, the Name is matched up against enum ScriptEventType before
        /// using custom event names for argument lookup.
        /// </summary>
        private ScriptEventType _type;

        /// <summary>
        /// Name of this event
        /// </summary>
        private string _name;

        /// <summary>
        /// String to hold the script for this script event.
        /// </summary>
        private string _script;

        /// <summary>
        /// Bool to indicate if we already compiled the script
        /// </summary>
        private bool _didCompile;
        /// <summary>
        /// Pointer to an ast node of the script...
        /// </summary>
        private PelteMex.AseCore.Ast.AstNode _execNode;

        /// <summary>
        /// Enumeration indicating the type of behavior when this event is invoked
        /// </summary>
        private AseInterruptType _interruptType;

        /// <summary>
        /// Returns the prototype of the event so that the user knows what the parameters are.
        /// </summary>
        /// <param name="eventType">Script event type to return documentation for</param>
        /// <param name="eventName">Name of event to return documentation for</param>
        /// <returns>String containing event prototype including parameter names.</returns>
        public static string EventPrototype(ScriptEventType eventType, string eventName)
        {
            // The checks run in order and the first match wins. A combined flag value is described
            // by its earliest matching group, so a drag bit takes precedence over a target bit.
            string prototype;
            if ((eventType & AllDragEventTypes) != 0)
                prototype = eventType.ToString() + "( " + ScriptEvent.ThisObjectName + ", " + ScriptEvent.TargetObjectName + " )";
            else if ((eventType & AllTargetEventTypes) != 0)
                prototype = eventType.ToString() + "( " + ScriptEvent.ThisObjectName + ", " + ScriptEvent.DragObjectName + " )";
            else if ((eventType & ScriptEventType.Highlighted) != 0)
                prototype = eventType.ToString() + "( " + ScriptEvent.ThisObjectName + ", " + ScriptEvent.IsMouseName + ", " + ScriptEvent.IsHighlightName + " )";
            else if ((eventType & ScriptEventType.WordListArrival) != 0)
                prototype = eventType.ToString() + "( " + ScriptEvent.WordListIdName + " )";
            else if ((eventType & AllActivityEventTypes) != 0)
                prototype = eventType.ToString() + "( " + ScriptEvent.ActivityNameName + " )";
            else if ((eventType & ScriptEventType.Configure) != 0)
                prototype = eventType.ToString() + "( " + ScriptEvent.Value1Name + " )";
            else if ((eventType & ScriptEventType.Reconfigure) != 0)
                prototype = eventType.ToString() + "( " + ScriptEvent.ThisObjectName + ", " + ScriptEvent.Value1Name + " )";
            else if (eventType != ScriptEventType.None)
                prototype = eventType.ToString() + "( " + ScriptEvent.ThisObjectName + " )";
            else
                prototype = eventName + "( " + ScriptEvent.ThisObjectName + " )";  
            return prototype;
        }

        /// <summary>
        /// Returns the default interrupt type for this event
        /// </summary>
        /// <param name="eventType">Script event type to return documentation for.</param>
        /// <returns>Returns an AseInterruptType indicating how this event should behave under normal circumstances.</returns>
        public static AseInterruptType DefaultInterruptType(ScriptEventType eventType)
        {
            // Unlisted types fall to the default branch and run Concurrent.
            switch (eventType)
            {
                case ScriptEventType.Selected:
                    return AseInterruptType.Exclusive;
                case ScriptEventType.Scanned:
                    return AseInterruptType.Exclusive;
                case ScriptEventType.PageOpen:
                case ScriptEventType.PageClose:
                    return AseInterruptType.Exclusive;
                case ScriptEventType.DragStart:
                case ScriptEventType.DragEnter:
                case ScriptEventType.DragLeave:
                case ScriptEventType.DragCancel:
                    return AseInterruptType.Concurrent;
                case ScriptEventType.DragDrop:
                    return AseInterruptType.Concurrent;
                case ScriptEventType.TargetStart:
                case ScriptEventType.TargetEnter:
                case ScriptEventType.TargetLeave:
                case ScriptEventType.TargetRemove:
                case ScriptEventType.TargetCancel:
                    return AseInterruptType.Concurrent;
                case ScriptEventType.TargetAdd:
                    return AseInterruptType.Concurrent;
                case ScriptEventType.Highlighted:
                    return AseInterruptType.Concurrent;
                case ScriptEventType.Design:
                case ScriptEventType.Localize:
                    return AseInterruptType.Exclusive;
                case ScriptEventType.ProjectClose:
                case ScriptEventType.ActivityOpen:
                case ScriptEventType.ActivityClose:
                case ScriptEventType.WordListArrival:
                case ScriptEventType.Reconfigure:
                case ScriptEventType.Configure:
                case ScriptEventType.Scroll:
                    return AseInterruptType.Exclusive;
                default:
                    return AseInterruptType.Concurrent;
            }
        }

        /// <summary>
        /// Returns the description of the event to the user based on the event type.
        /// </summary>
        /// <param name="eventType">Script event type to return documentation for</param>
        /// <returns>String containing the description of the event.</returns>
        private static string EventDescription(ScriptEventType eventType)
        {
            switch (eventType)
            {
                case ScriptEventType.Selected:
                    return "Occurs on an object when it is selected with the mouse.";
                case ScriptEventType.Scanned:
                    return "Occurs on an object when it is scanned.";
                case ScriptEventType.PageOpen:
                    return "Occurs on an object when the page is opened.";
                case ScriptEventType.PageClose:
                    return "Occurs on an object when the page is closed.";
                case ScriptEventType.DragStart:
                    return "Occurs on a draggable object when you start to drag it.";
                case ScriptEventType.DragEnter:
                    return "Occurs on a draggable object when it enters the area over a target.";
                case ScriptEventType.DragLeave:
                    return "Occurs on a draggable object when it leaves the area over a target.";
                case ScriptEventType.DragDrop:
                    return "Occurs on a draggable object when it is dropped into a target.";
                case ScriptEventType.DragCancel:
                    return "Occurs on a draggable object when you cancel dragging it, either by pressing the ESC key, or dropping the object where there is no target.";
                case ScriptEventType.TargetStart:
                    return "Occurs on a target when you start dragging one of its objects.";
                case ScriptEventType.TargetEnter:
                    return "Occurs on a target when a dragged object enters the area over it.";
                case ScriptEventType.TargetLeave:
                    return "Occurs on a target when a dragged object leaves the area over it.";
                case ScriptEventType.TargetAdd:
                    return "Occurs on a target when an object is dropped into it.";
                case ScriptEventType.TargetRemove:
                    return "Occurs on a target when one of its objects is dropped into another target.";
                case ScriptEventType.TargetCancel:
                    return "Occurs on a target when you cancel dragging one of its objects, either by pressing the ESC key, or dropping the object where there is no target.";
                case ScriptEventType.Highlighted:
                    return "Occurs on an object when it is highlighted by the mouse or by a selection method.";
                case ScriptEventType.Design:
                    return "Occurs when triggered by the designer.";
                case ScriptEventType.Localize:
                    return "Occurs when triggered by the localizer.";
                case ScriptEventType.ProjectClose:
                    return "Occurs when the project exits play-mode.  Note: executes for all parent folders of the current page.";
                case ScriptEventType.ActivityOpen:
                    return "Occurs when a page is opened from a different folder than the current page.  Note: executes only for parent folder of the new current page.";
                case ScriptEventType.ActivityClose:
                    return "Occurs when a page is opened from a different folder than the current page.  Note: executes only for parent folder of the previous current page.";
                case ScriptEventType.WordListArrival:
                    return "Occurs when a word list arrives from Boardmaker Achieve.  Note: executes for all parent folders of the current page.";
                case ScriptEventType.Configure:
                    return "Occurs when triggered by the SendConfigureEvent action.";
                case ScriptEventType.Reconfigure:
                    return "Occurs when triggered by the SendReconfigureEvent action.";
                case ScriptEventType.Scroll:
                    return "Occurs when triggered by the scrolling.";
                default:
                    // Types not listed here have an empty description.
                    return "";
            }
        }

        /// <summary>
        /// Returns the type of the event
        /// </summary>
        public ScriptEventType Type
        {
            get
            {
                return this._type;
            }
        }

        /// <summary>
        /// Returns the name of the script event.  For system events, the event name returned is the same
        /// as that of the event type.
        /// </summary>
        public string Name
        {
            get
            {
                return this._name;
            }

            set
            {
                this._name = value;
            }
        }

        private string _description = "";

        /// <summary>
        /// Gets or sets description of the event
        /// </summary>
        public string Description
        {
            get
            {
                // System events always report the fixed description for their type, and a stored
                // description is used only for named events.
                return (Type == ScriptEventType.None) ? this._description : ScriptEvent.EventDescription(Type);
            }
            set
            {
                // Setting a description on a system event does nothing, so the value is not saved
                // either.
                if (Type == ScriptEventType.None)
                    this._description = value;
                // Else, we are a system event, and we don't need to set the description.
            }
        }

        /// <summary>
        /// Returns the script associated to this event
        /// </summary>
        public string Script
        {
            get
            {
                return this._script;
            }
            set
            {
                // Make sure we recompile next time we lookup the script.
                this._script = value;
                // Clearing the flag makes the next Compile rebuild the tree, so the cached node
                // never lags behind the script text.
                this._didCompile = false;
            }
        }

        /// <summary>
        /// Gets or sets the exec type Exclusive or Concurrent (not Ignore).
        /// </summary>
        public AseInterruptType InterruptType
        {
            get
            {
                return this._interruptType;
            }

            set
            {
                this._interruptType = value;
            }
        }



        private readonly string _currentVersion = "1.0";
        #endregion

        #region Public Methods / Data

        /// <summary>
        /// Initializes a new instance of the <see cref="ScriptEvent"/> class.
        /// </summary>
        /// <param name="name">Name of script event being defined.</param>
        /// <param name="script">Script that will be executed by this object.</param>
        public ScriptEvent(string name, string script)
        {
            this._name = name;
            this._script = script;
            // Named events default to Exclusive, while system events are given Default so they
            // resolve per type.
            this._interruptType = AseInterruptType.Exclusive;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ScriptEvent"/> class.
        /// </summary>
        /// <param name="name">Name of script event being defined.</param>
        /// <param name="description">Description of script event being defined.</param>
        /// <param name="script">Script that will be executed by this object.</param>
        public ScriptEvent(string name, string description, string script)
            : this(name, script)
        {
            this._description = description;
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="ScriptEvent"/> class.
        /// </summary>
        /// <param name="atomEvents">The atom events.</param>
        /// <param name="script">The script.</param>
        public ScriptEvent(ScriptEventType atomEvents, string script): 
            this(atomEvents.ToString(), script)
        {
            this._type = atomEvents;
            // Default here is resolved later by GetExecInterruptType from the event type.
            this._interruptType = AseInterruptType.Default;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ScriptEvent"/> class.
        /// </summary>
        /// <param name="eventNodeNavigable">The event node navigable.</param>
        /// <param name="error">if set to <c>true</c> [error].</param>
        public ScriptEvent(IXPathNavigable eventNodeNavigable, out bool error)
        {
            XPathNavigator eventNav = eventNodeNavigable.CreateNavigator();
            this._name = eventNav.GetAttribute("name", string.Empty);
            this._description = eventNav.GetAttribute("description", string.Empty);
            string eStr = eventNav.GetAttribute("eventType", string.Empty);
            // A missing or empty eventType attribute leaves the type as None, so the node loads as
            // a named event.
            if (eStr.Length > 0) {
                // Enum.IsDefined matches names exactly and case-sensitively. An unknown name
                // returns at once with error set, and the caller drops the partly built event.
                if (!Enum.IsDefined(typeof(ScriptEventType), eStr)) {
                    error = true; // Report to the user.
                    return;
                } else {
                    this._type = (ScriptEventType)TextConverter.Enum(typeof(ScriptEventType), eStr, ScriptEventType.None);
                    // For system events the saved name is replaced by the enum name, so a renamed
                    // system event loads under its type name.
                    if (this._type != ScriptEventType.None)
                        this._name = this._type.ToString();
                }
            }
            // A missing or unrecognized interrupt attribute becomes Default.
            this._interruptType = (AseInterruptType)TextConverter.Enum(typeof(AseInterruptType), eventNav.GetAttribute("intrType", string.Empty), AseInterruptType.Default);
            // Only a text first child is read. Script text that begins with some other node type
            // is left null.
            if (eventNav.MoveToFirstChild() && eventNav.NodeType == XPathNodeType.Text)
                this._script = eventNav.Value;
            error = false;
        }

        /// <summary>
        /// Gets the type of the execute interrupt.
        /// </summary>
        /// <returns>
        /// Exclusive or Concurrent (Ignore will be translated into one of the above)
        /// </returns>
        public AseInterruptType GetExecInterruptType()
        {
            // Default is never returned; it is swapped for the per-type default, so callers see
            // only Exclusive or Concurrent.
            if (this._interruptType == AseInterruptType.Default)
                return ScriptEvent.DefaultInterruptType(this._type);
            return this._interruptType;
        }

        /// <summary>
        /// Gets the ref path.
        /// </summary>
        /// <returns>string</returns>
        public string GetRefPath(IScriptEventOwner owner, int row, int col)
        {
            // The path is the owner path plus the event key and cell. For a named event "Go" at
            // row 2, col 3 it ends "\EGo\X3\Y2". A system event uses "U" and its numeric enum
            // value instead.
            return owner.GetRefPath() + "\\" + (this._type == ScriptEventType.None ? "E" : "U") +
                (this._type == ScriptEventType.None ? this._name : ((int)this._type).ToString()) +
                "\\X" + col.ToString() + "\\Y" + row.ToString();
        }

        /// <summary>
        /// Increments the script references. Always flagged as "Used" in major view.
        /// </summary>
        /// <param name="context">MpsContext to use to compile script.</param>
        /// <param name="owner">The owner.</param>
        public void IncrementReferences(MpsContext context, IScriptEventOwner owner)
        {
            // we compile the script so that we can increment the smallest subset of references...
            context.IncrementScriptReferences(this.Compile(context), this.GetRefPath(owner, 0, 0));
        }

        /// <summary>
        /// Compiles the script 
        /// </summary>
        /// <param name="context">MpsContext to use during compile stage..</param>
        /// <returns>The resulting script compiled using the evaluator given.</returns>
        public AstNode Compile(MpsContext context)
        {
            // A null context returns null without marking the script compiled, so a later call
            // with a context still compiles.
            if (context == null)
                return null;

            return this.Compile(context.Evaluator);
        }
        
        /// <summary>
        /// Compiles a script using a given evaulator and returns the top most node.
        /// </summary>
        /// <param name="evaluator">Evaluator to use to compile script.</param>
        /// <returns>The resulting script compiled using the evaluator given.</returns>
        public AstNode Compile(AseEvaluator evaluator)
        {
            // The flag is set before evaluation, so a script that fails to compile is not retried
            // until Script is set again. A null result is also cached.
            if (evaluator != null && !this._didCompile) {
                this._didCompile = true;
                AstScriptBlock block = evaluator.EvaluateScript(this._script);
                if (block != null)
                    block.ScriptName = this.Name;
                this._execNode = block;
            }
            return this._execNode;
        }
        
        /// <summary>
        /// Determines whether the specified script event is a script event with an identical name and type.
        /// </summary>
        /// <param name="otherEvent">Other script event to compare with.</param>
        /// <returns>True if the specified script event is similar, false otherwise.</returns>
        public bool IsLike(ScriptEvent otherEvent)
        {    
            // Names are compared case-sensitively here, while the named-event dictionary ignores
            // case.
            return otherEvent != null && Name == otherEvent.Name && Type == otherEvent.Type;
        }

        /// <summary>
        /// Writes the settings to the specified writer in XML format.
        /// </summary>
        /// <param name="writer">Writer to output XML to.</param>
        public void WriteSettings(XmlWriter writer)
        {
            // Events with null or empty scripts are not written, so defaults created by
            // AlwaysGetEvent are not saved.
            if (this._script != null && this._script.Length > 0)
            {
                writer.WriteStartElement(ScriptEvent.XmlNode_Root);
                writer.WriteAttributeString("version", this._currentVersion);
                writer.WriteAttributeString("name", this._name);
                writer.WriteAttributeString("description", this._description);
                // The stored name is written for every event, but on reading a system event takes
                // its name from eventType instead.
                writer.WriteAttributeString("eventType", this._type.ToString());
                writer.WriteAttributeString("intrType", this._interruptType.ToString());
                // The script is written as CDATA. On reading it is taken from the first text
                // child.
                writer.WriteCData(this._script);
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Clones this script event.
        /// </summary>
        /// <returns>Resulting clone.</returns>
        public object Clone()
        {
            ScriptEvent clonedEvent = new ScriptEvent(this._name, (this._script == null ? null : (string)this._script.Clone()));
            clonedEvent._type = this._type;
            clonedEvent._interruptType = this._interruptType;
            clonedEvent._description = this._description;
            // A system event's clone is renamed to its type name, so a clone always matches the
            // key a loader would use.
            if (this._type > ScriptEventType.None)
                clonedEvent.Name = this._type.ToString();
            return clonedEvent;
        }
        #endregion
    }

    /// <summary>
    /// Defines the less strict method of comparing script events.
    /// </summary>
    public class ScriptEventComparer : System.Collections.Generic.IEqualityComparer<ScriptEvent>
    {
        /// <summary>
        /// Determines if the given events are "like" using the ScriptEvent.IsLike method.
        /// </summary>
        public bool Equals(ScriptEvent x, ScriptEvent y)
        {
            // Unlike a general comparer, x must not be null, or this throws.
            return x.IsLike(y);
        }

        /// <summary>
        /// Retrieves the hash code for a script event based on its name.
        /// </summary>
        public int GetHashCode(ScriptEvent obj)
        {
            // The hash uses the name as is, while Equals also compares the type; events that
            // compare equal have the same name, so their hashes match.
            return obj.Name.GetHashCode();
        }
    }

    /// <summary>
    /// Collection of events.
    /// </summary>
    public sealed class ScriptEvents : IEnumerable<ScriptEvent>
    {
        #region Private Data, Properties and Methods

        #region Properties
        /// <summary>
        /// Gets a value indicating the script event types supported by the given object.
        /// </summary>
        public ScriptEventType SupportedTypes
        {
            get
            {
                if (this._owner == null)
                    return ScriptEventType.None;
                return this._owner.SupportedEventTypes;
            }
        }

        /// <summary>
        /// Gets the default type of the event.
        /// </summary>
        public ScriptEventType DefaultType
        {
            get
            {
                if (this._owner == null)
                    return ScriptEventType.None;
                return this._owner.DefaultEventType;
            }
        }
        #endregion Properties

        #region Fields
        /// <summary>Constant for Root Node when saving </summary>
        public const string XmlNode_Root = "events";
        /// <summary>Reference to our owner.</summary>
        private IScriptEventOwner _owner;
        /// <summary>Dictionary to contain all the known system events.</summary>
        private Dictionary<ScriptEventType, ScriptEvent> _systemEvents;
        /// <summary>Dictionary to contain all the custom named events.</summary>
        private Dictionary<string, ScriptEvent> _namedEvents;

        /// <summary>
        /// Version of this implementation of ScriptEvents
        /// </summary>
        private readonly string _currentVersion = "1.0";

        #endregion Fields
        #endregion Private Data, Properties and Methods

        #region Public Methods

        #region Properties
        /// <summary>
        /// Gets or sets the script event at the specified index.
        /// </summary>
        public string this[ScriptEventType eventIdx]
        
        {
            get
            {
                if (this._systemEvents.TryGetValue(eventIdx, out ScriptEvent evt))
                    return evt.Script;
                return null;
            }
            set
            {
                if (this._systemEvents.TryGetValue(eventIdx, out ScriptEvent evt))
                    evt.Script = value;
                else
                {
                    // New system events start with Default interrupt type through the type-based
                    // constructor.
                    evt = new ScriptEvent(eventIdx, value);
                    this._systemEvents.Add(eventIdx, evt);
                }
            }
        }

        /// <summary>
        /// Gets or sets the script event with the specified name.
        /// </summary>
        public string this[string nameIdx]
        {
            get
            {
                if (this._namedEvents.TryGetValue(nameIdx, out ScriptEvent evt))
                    return evt.Script;
                return null;
            }
            set
            {
                if (this._namedEvents.TryGetValue(nameIdx, out ScriptEvent evt))
                    evt.Script = value;
                else
                {
                    // New named events start as Exclusive through the name-based constructor.
                    evt = new ScriptEvent(nameIdx, value);
                    this._namedEvents.Add(nameIdx, evt);
                }
            }
        }

        /// <summary>
        /// Gets the default script event for this collection of script events. May be null if the script event owner has not
        /// be set or if the script event owner doesn't implement the DefaultEventType.
        /// </summary>
        public ScriptEvent Default
        {
            get
            {
                if (this._owner == null)
                    return null;
                // Reading the default creates and stores an empty event for the default type if
                // none exists.
                return this.AlwaysGetEvent(this._owner.DefaultEventType);
            }
        }
        #endregion Properties

        #region Methods

        /// <summary>
        /// Initializes a new instance of the <see cref="ScriptEvents"/> class.
        /// </summary>
        /// <param name="owner">The owner.</param>
        public ScriptEvents(IScriptEventOwner owner)
        {
            this._owner = owner;
            this._systemEvents = new Dictionary<ScriptEventType, ScriptEvent>();
            // Named events are looked up without regard to case, so "Click" and "click" share one
            // entry.
            this._namedEvents = new Dictionary<string, ScriptEvent>(StringComparer.OrdinalIgnoreCase);
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="ScriptEvents"/> class.
        /// </summary>
        /// <param name="owner">The owner.</param>
        /// <param name="eventsNodeNavigable">The events node navigable.</param>
        public ScriptEvents(IScriptEventOwner owner, IXPathNavigable eventsNodeNavigable)
            : this(owner)
        {
            XPathNodeIterator events = eventsNodeNavigable.CreateNavigator().SelectChildren(XPathNodeType.Element);
            while (events.MoveNext()) {
                // Child elements not called "event" are skipped.
                if (string.Equals(events.Current.Name, ScriptEvent.XmlNode_Root, StringComparison.OrdinalIgnoreCase))	// Ignore invalid sub elements.
                {
                    bool error;
                    ScriptEvent se = new ScriptEvent(events.Current, out error);
                    if (se != null && !error)
                        Add(se);
                }
            }
        }

        #region IEnumerable<ScriptEvent> interface methods
        /// <summary>
        /// Returns an enumerator that iterates through a collection.
        /// </summary>
        /// <returns>An enumerator object that can be used to iterate through the collection.</returns>
        public IEnumerator<ScriptEvent> GetEnumerator()
        {
            // This walks every supported flag in enum order and creates empty events for any that
            // are missing, so enumerating changes the collection. System events come first, then
            // named ones.
            ScriptEventType[] vals = (ScriptEventType[])Enum.GetValues(typeof(ScriptEventType));
            ScriptEventType curVal = this.SupportedTypes;
            for (int i = 0; i < vals.Length; i++)
                if ((curVal & vals[i]) != 0)
                    yield return this.AlwaysGetEvent(vals[i]);
            foreach (KeyValuePair<string, ScriptEvent> keyVal in this._namedEvents)
                yield return keyVal.Value;
        }

        /// <summary>
        /// Returns an enumerator that iterates through a collection.
        /// </summary>
        /// <returns>An enumerator object that can be used to iterate through the collection.</returns>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
        #endregion

        /// <summary>
        /// Clears this instance.
        /// </summary>
        public void Clear()
        {
            this._systemEvents.Clear();
            this._namedEvents.Clear();
        }

        /// <summary>
        /// Writes the settings to the specified writer in XML format.
        /// </summary>
        /// <param name="outputWriter">Writer to serialize XML into.</param>
        public void Save(XmlWriter outputWriter)
        {
            // An empty collection writes nothing, so the events element appears only when at least
            // one event is stored. It may still hold no children if every script is empty.
            if (this._namedEvents.Count > 0 || this._systemEvents.Count > 0) {
                outputWriter.WriteStartElement(ScriptEvents.XmlNode_Root);
                outputWriter.WriteAttributeString("version", this._currentVersion);
                foreach (ScriptEvent script in this._namedEvents.Values)
                    script.WriteSettings(outputWriter);
                foreach (ScriptEvent script in this._systemEvents.Values)
                    script.WriteSettings(outputWriter);
                outputWriter.WriteEndElement();
            }
        }

        /// <summary>
        /// Clones all events for the specified owner.
        /// </summary>
        /// <param name="forOwner">The owner for the cloned events.</param>
        /// <returns>Resulting cloned set of events</returns>
        public ScriptEvents Clone(IScriptEventOwner forOwner)
        {
            // A null owner keeps the current owner for the clone.
            if (forOwner == null)
                forOwner = this._owner;
            ScriptEvents clonedSet = new ScriptEvents(forOwner);
            foreach (ScriptEvent evt in this._systemEvents.Values)
                clonedSet.Add((ScriptEvent)evt.Clone());
            foreach (ScriptEvent evt in this._namedEvents.Values)
                clonedSet.Add((ScriptEvent)evt.Clone());
            return clonedSet;
        }

        /// <summary>
        /// Determines whether this collection has a valid script for a given event index.
        /// </summary>
        /// <param name="eventIdx">Event index to check</param>
        /// <returns>True if the collection has a valid script, false if not</returns>
        public bool HasScript(ScriptEventType eventIdx)
        {
            return !string.IsNullOrEmpty(this[eventIdx]);
        }

        /// <summary>
        /// Determines whether this collection has a valid script for a given named event.
        /// </summary>
        /// <param name="nameIdx">Named event to check</param>
        /// <returns>True if the collection has a valid script, false otherwise</returns>
        public bool HasScript(string nameIdx)
        {
            return !string.IsNullOrEmpty(this[nameIdx]);
        }

        /// <summary>
        /// Determines whether this collection has a valid script for any system event.
        /// </summary>
        /// <returns>True if the collection has a valid script, false otherwise</returns>
        public bool HasScript()
        {
            // This checks only system events; named events are never counted.
            foreach (ScriptEventType type in Enum.GetValues(typeof(ScriptEventType)))
                if (type != ScriptEventType.None && this.HasScript(type))
                    return true;
            return false;
        }
        /// <summary>
        /// Gets the event like.
        /// </summary>
        /// <param name="myEvent">object of ScriptEvent type</param>
        /// <returns>object of ScriptEvent type</returns>
        public ScriptEvent GetEventLike(ScriptEvent myEvent)
        {
            ScriptEvent eventToReturn = null;
            // Events with a type above None go to the system table, and all others go to the named
            // table, just as Add stores them.
            if (myEvent.Type > ScriptEventType.None)
            {
                if (this._systemEvents.TryGetValue(myEvent.Type, out eventToReturn))
                    return eventToReturn;
            }
            else if (this._namedEvents.TryGetValue(myEvent.Name, out eventToReturn))
                return eventToReturn;
            return null;
        }

        /// <summary>
        /// Gets the type of the interrupt.
        /// </summary>
        /// <param name="eventIdx">Event Index</param>
        /// <returns>Interrupted Type</returns>
        public AseInterruptType GetInterruptType(ScriptEventType eventIdx)
        {
            ScriptEvent curEvent = this.GetEvent(eventIdx);
            // A missing event returns Default and is not resolved to a per-type value.
            if (curEvent == null)
                return AseInterruptType.Default;
            return curEvent.GetExecInterruptType();
        }

        /// <summary>
        /// Finds the specified script event.
        /// </summary>
        /// <param name="eventIdx">Event being searched for</param>
        /// <returns>The found script event, or null if the event did not exist in the set</returns>
        public ScriptEvent GetEvent(ScriptEventType eventIdx)
        {
            if (this._systemEvents.TryGetValue(eventIdx, out ScriptEvent evt))
                return evt;
            return null;
        }

        /// <summary>
        /// Finds the specified valid script event.
        /// </summary>
        /// <param name="eventIdx">Event being searched for</param>
        /// <returns>Null if the event did not exist in this event set, or if the event's script was empty.</returns>
        public ScriptEvent GetValidEvent(ScriptEventType eventIdx)
        {
            ScriptEvent evt = this.GetEvent(eventIdx);
            if (evt != null && !string.IsNullOrEmpty(evt.Script))
                return evt;
            return null;
        }


        /// <summary>
        /// Finds the specified script event
        /// </summary>
        /// <param name="nameIdx">Name being searched for</param>
        /// <returns>The found script event, or null if the event did not exist in the set</returns>
        public ScriptEvent GetEvent(string nameIdx)
        {
            ScriptEvent evt;
            if (this._namedEvents.TryGetValue(nameIdx, out evt))
                return evt;
            return null;
        }

        /// <summary>
        /// Finds the specified valid script event.
        /// </summary>
        /// <param name="nameIdx">Name being searched for</param>
        /// <returns>Null if the event did not exist in the event set, or if the event's script was empty</returns>
        public ScriptEvent GetValidEvent(string nameIdx)
        {
            ScriptEvent evt = this.GetEvent(nameIdx);
            if (evt != null && !string.IsNullOrEmpty(evt.Script))
                return evt;
            return null;
        }


        /// <summary>
        /// Adds an event to the collection.
        /// </summary>
        /// <param name="eventToAdd">Script event being added</param>
        public void Add(ScriptEvent eventToAdd)
        {
            if (eventToAdd.Type > ScriptEventType.None)
                this._systemEvents[eventToAdd.Type] = eventToAdd;
            else
                this._namedEvents[eventToAdd.Name] = eventToAdd;
        }

        /// <summary>
        /// Deletes the specified named script event.
        /// </summary>
        /// <param name="eventName">Name of the event to delete.</param>
        public void Delete(string eventName)
        {
            // Only named events can be deleted. A missing name is ignored.
            if (this._namedEvents.ContainsKey(eventName))
                this._namedEvents.Remove(eventName);
        }

        /// <summary>
        /// Increments the references for all the script events in this collection.
        /// </summary>
        /// <param name="context">The context to use when compiling scripts</param>
        public void IncrementReferences(MpsContext context)
        {
            foreach (ScriptEvent evt in this._systemEvents.Values)
                evt.IncrementReferences(context, this._owner);
            foreach (ScriptEvent evt in this._namedEvents.Values)
                evt.IncrementReferences(context, this._owner);
        }

        /// <summary>
        /// Discovers the export dependencies.
        /// </summary>
        /// <param name="atom">The atom.</param>
        /// <param name="exportDiscovery">The export discovery.</param>
        public void DiscoverExportDependencies(Atom atom, PelteMex.Interfaces.IExportDiscovery exportDiscovery)
        {
            foreach (ScriptEvent evt in this._systemEvents.Values)
                exportDiscovery.AddScript(evt.Script);
            foreach (ScriptEvent evt in this._namedEvents.Values)
                exportDiscovery.AddScript(evt.Script);
        }

        /// <summary>
        /// Appends an action to the specified event.
        /// </summary>
        /// <param name="atomEvents">The atom events.</param>
        /// <param name="newAction">The new action.</param>
        /// <returns><c>true</c> if the event's script could be updated, <c>false</c> otherwise.</returns>
        public bool AppendActionToEvent(ScriptEventType atomEvents, string newAction)
        {
            string oldScript = this[atomEvents];
            if(oldScript == null || oldScript.Length <= 0)
                this[atomEvents] = newAction;
            else
            {
                char tCur = oldScript[oldScript.Length-1];
                // When the script already ends in a line feed or carriage return, the action is
                // appended directly; otherwise a newline is put in first, so "a" plus "b" gives
                // "a\nb".
                if(tCur == 10 || tCur == 13)
                    this[atomEvents] = oldScript + newAction;
                else
                    this[atomEvents] = oldScript + '\n' + newAction;
            }
            // This always returns true.
            return true;
        }
        /// <summary>
        /// Always gets the event.
        /// </summary>
        /// <param name="eventType">object of ScriptEventType type</param>
        /// <returns>object of ScriptEvent type</returns>
        private ScriptEvent AlwaysGetEvent(ScriptEventType eventType)
        {
            ScriptEvent curEvent = this.GetEvent(eventType);
            if (curEvent == null)
            {
                // The placeholder is stored with an empty script, so it is skipped on save and
                // fails GetValidEvent and HasScript.
                curEvent = new ScriptEvent(eventType, "");
                this._systemEvents[eventType] = curEvent;
            }
            return curEvent;
        }
        #endregion Methods

        #endregion Public Methods
    }
}
