/*
 * Describes a design tool. Its type is fixed at construction, while the operation type, flags,
 * key, class, atom definition and a callback for configuring a created atom are set afterwards. A
 * field attribute carries the shape type tied to a tool.
 */
using System;
using PelteMex.Atom;
using PelteMex.Themes;

namespace PelteMex.AppManager
{
    public class DesignTool
    {
        public DesignToolType Type { get; }
        public DesignOpType OpType { get; set; }
        public bool IsRepeatable { get; set; }
        public bool IsDefaultTool { get; set; }
        public bool IsPowerUser { get; set; }
        public string Key { get; set; }
        public string Class { get; set; }
        public string AtomDefinition { get; set; }
        public Action<Atom.Atom> ConfigureCreatedAtom;

        public DesignTool(DesignToolType type)
        {
            this.Type = type;
        }
    }

    [System.AttributeUsage(System.AttributeTargets.Field)]
    sealed class ShapeToolAttribute : Attribute
    {
        public ShapeType ShapeType { get; }

        public ShapeToolAttribute(ShapeType shapeType)
        {
            this.ShapeType = shapeType;
        }
    }
}
