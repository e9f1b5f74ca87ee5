// Stand-in for the legacy board library, which can't be had: it reads one board file laid out in the blocks that
// titan_board.cs's enums describe. Only the members the converter calls. All numbers are little-endian, strings are
// BinaryWriter strings (length-prefixed UTF-8):
//   "TBRD", int version (1), string name, int width, int height
//   int buttonCount, then per button: byte TitanButtonType, int TitanButtonFlag, int x, y, width, height, string name,
//     int itemCount, then per item: byte TitanItemEnum, int TitanItemFlag, int x, y, width, height, then
//       Text: string text | Bitmap: uint transparent colour, int size, bytes of a .bmp file | Metafile: ushort symbol id | Line: -
//     int actionCount, then per action: int TitanActionEnum, long flags, string argument (parts separated by tabs)
//   int macroCount, then per macro: string name, int actionCount, actions as above
using System;
using System.IO;
using System.Text;

namespace PelteMex.TitanConverter
{
    public static class TitanHelper
    {
        public const string Signature = "TBRD";

        /// <summary>Reads a board file; null when the file is missing or is not a board.</summary>
        public static TitanBoard LoadBoard(string boardPath)
        {
            if (!File.Exists(boardPath))
                return null;
            try
            {
                using (BinaryReader reader = new BinaryReader(File.OpenRead(boardPath), Encoding.UTF8))
                {
                    if (Encoding.ASCII.GetString(reader.ReadBytes(4)) != Signature || reader.ReadInt32() != 1)
                        return null;
                    TitanBoard board = new TitanBoard { Path = boardPath, Name = reader.ReadString(), Width = reader.ReadInt32(), Height = reader.ReadInt32() };
                    int buttonCount = reader.ReadInt32();
                    for (int i = 0; i < buttonCount; i++)
                        board.ButtonList.Add(ReadButton(reader));
                    int macroCount = reader.ReadInt32();
                    for (int i = 0; i < macroCount; i++)
                        board.MacroList.Add(new TitanMacro { Name = reader.ReadString(), ActionList = ReadActions(reader) });
                    return board;
                }
            }
            catch (EndOfStreamException)
            {
                return null;
            }
        }

        private static TitanButton ReadButton(BinaryReader reader)
        {
            TitanButton button = new TitanButton();
            button.ButtonType = (TitanButtonType)reader.ReadByte();
            button.Flags = (TitanButtonFlag)reader.ReadInt32();
            button.Bounds = ReadBounds(reader);
            button.Name = reader.ReadString();
            int itemCount = reader.ReadInt32();
            for (int i = 0; i < itemCount; i++)
                button.ItemList.Add(ReadItem(reader));
            button.ActionList = ReadActions(reader);
            return button;
        }

        private static TitanItem ReadItem(BinaryReader reader)
        {
            TitanItemEnum kind = (TitanItemEnum)reader.ReadByte();
            TitanItemFlag flags = (TitanItemFlag)reader.ReadInt32();
            System.Drawing.Rectangle bounds = ReadBounds(reader);
            TitanItem item;
            switch (kind)
            {
                case TitanItemEnum.Text: item = new TitanTextItem { Text = reader.ReadString() }; break;
                case TitanItemEnum.Bitmap:
                    uint color = reader.ReadUInt32();
                    item = new TitanBitmapItem { ItemColor = color, BmpBuffer = reader.ReadBytes(reader.ReadInt32()) };
                    break;
                case TitanItemEnum.Metafile: item = new TitanMetafileItem { ID = reader.ReadUInt16() }; break;
                case TitanItemEnum.Line: item = new TitanLineItem(); break;
                default: throw new InvalidDataException("Unknown item kind " + kind);
            }
            item.ItemType = kind;
            item.Flags = flags;
            item.Bounds = bounds;
            return item;
        }

        private static System.Collections.Generic.List<TitanAction> ReadActions(BinaryReader reader)
        {
            System.Collections.Generic.List<TitanAction> actions = new System.Collections.Generic.List<TitanAction>();
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
                actions.Add(new TitanAction { ActionType = (TitanActionEnum)reader.ReadInt32(), Flags = reader.ReadInt64(), Argument = reader.ReadString() });
            return actions;
        }

        private static System.Drawing.Rectangle ReadBounds(BinaryReader reader)
        {
            return new System.Drawing.Rectangle(reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32());
        }
    }
}
