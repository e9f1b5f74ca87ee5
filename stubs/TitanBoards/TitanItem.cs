// Stand-in for the legacy board library: the items drawn on a button. See TitanHelper.cs.
using System.Drawing;

namespace PelteMex.TitanConverter
{
    public abstract class TitanItem
    {
        public TitanItemEnum ItemType { get; set; }
        public TitanItemFlag Flags { get; set; }
        public Rectangle Bounds { get; set; }
        public RectangleF ViewBounds { get; set; }
    }

    public class TitanTextItem : TitanItem
    {
        public string Text { get; set; }
    }

    public class TitanBitmapItem : TitanItem
    {
        /// <summary>Colour that the board draws as transparent.</summary>
        public uint ItemColor { get; set; }
        public byte[] BmpBuffer { get; set; }

        public byte[] GetBmpBuffer()
        {
            return BmpBuffer;
        }
    }

    public class TitanMetafileItem : TitanItem
    {
        /// <summary>Symbol number of the library picture.</summary>
        public int ID { get; set; }
    }

    public class TitanLineItem : TitanItem
    {
    }
}
