/// <summary>
/// Instruction types of a delta code table entry; the values are those stored in the table bytes.
/// </summary>
internal enum EntryKind : byte
{
    NoOp = 0,

    Add = 1,

    Run = 2,

    Copy = 3
}
