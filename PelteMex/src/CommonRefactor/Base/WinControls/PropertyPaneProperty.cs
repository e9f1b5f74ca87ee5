/*
 * Holds a name and an integer type code as public mutable fields, set by the constructor.
 */
using System;

namespace CommonRefactor.Base.WinControls
{
    public class PropertyPaneProperty
    {
        public string Name;
        public int Type;

        public PropertyPaneProperty(string name, int type)
        {
            Name = name;
            Type = type;
        }
    }     
}
