/*
 * Holds the metadata of one registered action: the manager that owns it, its name, description,
 * prototype and UID, its category and flag bits, and an opaque data tag. AseActionGroup links a
 * primary action to its overloads. An action counts as primary only once its protected internal
 * _group field has been set, which the constructor never does.
 */
using System;
using System.Collections.Generic;

namespace PelteMex.AseActions
{
    public class AseAction
    {
        protected AseActionManager _owner;
        protected string _name;
        protected string _description;
        protected string _prototype;
        protected string _uid;
        protected object _dataTag;
        protected PelteMex.AseActionCommon.ActionCategory _categories;
        protected PelteMex.AseActionCommon.ActionFlags _flags;
        protected internal AseActionGroup _group = null;
        protected List<string> _tags = new List<string>();

        /// <summary>
        /// The private constructor forces every action to be built with the full constructor.
        /// </summary>
        private AseAction() { }

        public AseAction(AseActionManager owner, string name, 
            string description, 
            string prototype, string uid,
            PelteMex.AseActionCommon.ActionCategory categories,
            PelteMex.AseActionCommon.ActionFlags flags,
            object dataTag)
        {
            this._owner = owner;
            _name = name;
            _description = description;
            _prototype = prototype;
            _uid = uid;
            this._categories = categories;
            this._flags = flags;
            this._dataTag = dataTag;
            this._tags = new List<string>();
		}

        public AseActionManager ActionManager { get { return _owner; } }
        public string Name { get { return _name; } }
        public string Description { get { return _description; } }
        public string Prototype { get { return _prototype; } }

        public string UID { get { return _uid; } }

        public PelteMex.AseActionCommon.ActionFlags Flags { get { return _flags; } }
        public object DataTag { get { return _dataTag; } }
        public AseActionGroup Group { get { return _group; } }

        /// <summary>
        /// True only when a group has been attached; it does not check whether the group's Action
        /// refers back to this instance.
        /// </summary>
        public bool IsPrimaryAction { get { return this._group != null; } }

        public PelteMex.AseActionCommon.ActionCategory CategoryFlags { get { return this._categories; } }
        /// <summary>
        /// Recomputed on every read through CategoryConverter, so it returns a new array each time,
        /// or null when no category has a CategoryAttr name.
        /// </summary>
        public string[] Categories { get { return PelteMex.AseActionCommon.CategoryConverter.ToStringArray(this._categories); } }

        /// <summary>
        /// Not set by the constructor, so every action starts with this value false.
        /// </summary>
        public bool IsFavorite { get; set; }
    }
    /// <summary>
    /// Both members are public fields. The constructor guarantees that OverLoads starts as an empty
    /// list, while Action starts as null.
    /// </summary>
    public class AseActionGroup
    {
        public AseAction Action = null;
        public List<AseAction> OverLoads = null;
        public AseActionGroup()
        {
            this.OverLoads = new List<AseAction>();
        }
    }
}
