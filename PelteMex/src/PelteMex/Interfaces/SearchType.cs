/*
 * Search categories as bit flags. SenseToken includes PartemeToken's bit (0x04000 | 0x02000 =
 * 0x06000), and All sets the low 24 bits.
 */
namespace PelteMex.Interfaces;

using System;

[Flags]
public enum SearchType
{
    None = 0x00,
    Symbol = 0x00001,
    Page = 0x00002,
    Vocabulary = 0x00004,
    MyPhrases = 0x00008,
    Slots = 0x00010,
    Audio = 0x00020,
    Text = 0x00040,
    Video = 0x00080,
    EBook = 0x00100,
    Actions = 0x00200,
    Macros = 0x00400,
    Remotes = 0x00800,
    Project = 0x01000,
    PartemeToken = 0x04000,
    SenseToken = PartemeToken | 0x02000,
    ProjectTemplate = 0x08000 | 0x08000,
    Gadget = 0x20000,
    All = 0xFFFFFF,
}
