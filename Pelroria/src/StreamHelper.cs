namespace Pelroria;

internal static class StreamHelper
{
    /// <summary>
    /// Always consumes count bytes and maps each byte to one char; the end of the stream reads as
    /// a zero byte. Returns the text before the first zero byte, or all count chars when there is
    /// none.
    /// </summary>
    public static string ReadString(this Stream stream, Int32 count)
    {
        var buf = new char[count];
        var firstNull = -1;
        int i;
        for (i = 0; i < count; i++)
        {
            buf[i] = (char)Math.Max(stream.ReadByte(), 0);
            if ((0 == buf[i]) && (-1 == firstNull))
                firstNull = i;
        }

        if ((i == count) && (-1 == firstNull))
            firstNull = count;
        else if (-1 == firstNull)
            return null;
        return new string(buf, 0, firstNull);
    }

    /// <summary>
    /// Writes bytes from offset up to count: "abc" with count 5 writes 61 62 63 00 00. Longer
    /// strings are truncated.
    /// </summary>
    public static void WriteString(this Stream stream, string str, int offset, int count)
    {
        str ??= string.Empty;
        var len = str.Length;
        int i;
        for (i = offset; i < len && i < count; i++)
            stream.WriteByte((byte)str[i]);
        for (; i < count; i++)
            stream.WriteByte(0);
    }

    public static void WriteBytes(this Stream stream, byte[] bytes, int offset, int count)
    {
        int i;
        var len = bytes.Length;
        for (i = offset; i < len && i < count; i++)
            stream.WriteByte(bytes[i]);
        for (; i < count; i++)
            stream.WriteByte(0);
    }
}
