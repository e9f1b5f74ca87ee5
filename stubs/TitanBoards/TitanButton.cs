// Stand-in for the legacy board library: a button, its items and actions. See TitanHelper.cs.
using System.Collections.Generic;
using System.Drawing;

namespace PelteMex.TitanConverter
{
    public class TitanButton
    {
        public string Name { get; set; }
        public TitanButtonType ButtonType { get; set; }
        public TitanButtonFlag Flags { get; set; }
        public Rectangle Bounds { get; set; }
        public RectangleF ViewBounds { get; set; }
        public List<TitanItem> ItemList { get; } = new List<TitanItem>();
        public List<TitanAction> ActionList { get; set; } = new List<TitanAction>();
        public bool HasItems { get { return ItemList.Count > 0; } }
        public bool IsMovable { get { return HasFlag(TitanButtonFlag.Sprite); } }

        public bool HasFlag(TitanButtonFlag flag)
        {
            return (Flags & flag) == flag;
        }
    }

    public class TitanAction
    {
        public TitanActionEnum ActionType { get; set; }
        public long Flags { get; set; }
        public string Argument { get; set; }

        public string GetString()
        {
            return Argument ?? "";
        }
    }

    public class TitanMacro
    {
        public string Name { get; set; }
        public List<TitanAction> ActionList { get; set; } = new List<TitanAction>();
    }
}
