/// <summary>
/// A delta code table: for each of the 256 opcodes, two instructions (kind, size, mode). Its byte
/// form is six arrays of 256 bytes in the order kind 1, kind 2, size 1, size 2, mode 1, mode 2.
/// </summary>
internal sealed class EntryTable
{
    private const int Size = 256;

    /// <summary>
    /// The default code table of RFC 3284, section 5.6, with near cache 4 and same cache 3.
    /// </summary>
    internal static readonly EntryTable Default = CreateDefault();

    private readonly byte[] data;

    internal EntryTable(byte[] data)
    {
        this.data = data;
    }

    internal TaggedValue this[int opcode, int index]
    {
        get
        {
            return new TaggedValue(
                (EntryKind)this.data[index * Size + opcode],
                this.data[(2 + index) * Size + opcode],
                this.data[(4 + index) * Size + opcode]);
        }
    }

    internal byte[] ToBytes()
    {
        return (byte[])this.data.Clone();
    }

    private static EntryTable CreateDefault()
    {
        var bytes = new byte[Size * 6];
        var opcode = 0;

        // RUN with its size in the instruction stream.
        Set(bytes, opcode++, EntryKind.Run, 0, 0, EntryKind.NoOp, 0, 0);

        // ADD of size 0 (size follows) and 1 to 17.
        for (var size = 0; size <= 17; size++)
        {
            Set(bytes, opcode++, EntryKind.Add, size, 0, EntryKind.NoOp, 0, 0);
        }

        // COPY in modes 0 to 8, of size 0 (size follows) and 4 to 18.
        for (var mode = 0; mode <= 8; mode++)
        {
            Set(bytes, opcode++, EntryKind.Copy, 0, mode, EntryKind.NoOp, 0, 0);
            for (var size = 4; size <= 18; size++)
            {
                Set(bytes, opcode++, EntryKind.Copy, size, mode, EntryKind.NoOp, 0, 0);
            }
        }

        // ADD of size 1 to 4 followed by COPY of size 4 to 6 in modes 0 to 5.
        for (var mode = 0; mode <= 5; mode++)
        {
            for (var addSize = 1; addSize <= 4; addSize++)
            {
                for (var copySize = 4; copySize <= 6; copySize++)
                {
                    Set(bytes, opcode++, EntryKind.Add, addSize, 0, EntryKind.Copy, copySize, mode);
                }
            }
        }

        // ADD of size 1 to 4 followed by COPY of size 4 in modes 6 to 8.
        for (var mode = 6; mode <= 8; mode++)
        {
            for (var addSize = 1; addSize <= 4; addSize++)
            {
                Set(bytes, opcode++, EntryKind.Add, addSize, 0, EntryKind.Copy, 4, mode);
            }
        }

        // COPY of size 4 in modes 0 to 8 followed by ADD of size 1.
        for (var mode = 0; mode <= 8; mode++)
        {
            Set(bytes, opcode++, EntryKind.Copy, 4, mode, EntryKind.Add, 1, 0);
        }

        return new EntryTable(bytes);
    }

    private static void Set(byte[] bytes, int opcode, EntryKind kind1, int size1, int mode1, EntryKind kind2, int size2, int mode2)
    {
        bytes[opcode] = (byte)kind1;
        bytes[Size + opcode] = (byte)kind2;
        bytes[2 * Size + opcode] = (byte)size1;
        bytes[3 * Size + opcode] = (byte)size2;
        bytes[4 * Size + opcode] = (byte)mode1;
        bytes[5 * Size + opcode] = (byte)mode2;
    }
}
