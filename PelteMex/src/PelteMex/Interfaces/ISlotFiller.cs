/*
 * Fills a slot from a string, a search or another slot, saved in binary or XML. Size, comparison
 * and a best string are also exposed.
 */
namespace PelteMex.Interfaces;

using System.IO;

public enum SlotFillerType
{
    String,
    Search,
    Slot
}

public interface ISlotFiller : IExportable
{
    SlotFillerType Type { get; }
    bool LoadFiller(BinaryReader br);
    bool SaveFiller(BinaryWriter bw);
    int GetFillerSize();
    bool SameAs(ISlotFiller otherFiller);
    string BestString { get; }
}
