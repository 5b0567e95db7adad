/*
 * Builds small binary files in memory and writes each to disk only where no file exists yet. Png
 * lays out the PNG signature and then IHDR, IDAT and IEND chunks. Chunk frames each one with a
 * big-endian length and a CRC-32 over type and data, taken from a table built once when the class
 * loads. The pixel data is zlib-compressed all-zero scanlines. Mp3 returns a fixed-size frame with
 * only its first four bytes set, and Write makes the target folder before writing.
 */
using System;
using System.IO;
using System.IO.Compression;

/// <summary>
/// Blank placeholder art and sound: a transparent PNG of a given size and a silent MP3 frame.
/// </summary>
public static class Placeholders
{
    static readonly uint[] crcTable = BuildCrcTable();

    static uint[] BuildCrcTable()
    {
        var table = new uint[256];
        for (uint n = 0; n < 256; n++)
        {
            uint c = n;
            // The standard reflected CRC-32 table: each entry is eight shift steps on the byte
            // value, folding the polynomial in whenever the bit shifted out is 1.
            for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
            table[n] = c;
        }
        return table;
    }

    static uint Crc(byte[] data, int start, int count)
    {
        // PNG's CRC starts from all ones and is inverted at the end; each loop step folds one byte
        // in through the table.
        uint c = 0xFFFFFFFF;
        for (int i = start; i < start + count; i++) c = crcTable[(c ^ data[i]) & 0xFF] ^ (c >> 8);
        return c ^ 0xFFFFFFFF;
    }

    static void BigEndian(Stream s, uint v)
    {
        s.WriteByte((byte)(v >> 24)); s.WriteByte((byte)(v >> 16)); s.WriteByte((byte)(v >> 8)); s.WriteByte((byte)v);
    }

    static void Chunk(Stream s, string type, byte[] data)
    {
        var body = new byte[4 + data.Length];
        // The type is read as four single-byte characters, so a shorter name throws and a longer
        // one is cut to four.
        for (int i = 0; i < 4; i++) body[i] = (byte)type[i];
        Array.Copy(data, 0, body, 4, data.Length);
        BigEndian(s, (uint)data.Length);
        s.Write(body, 0, body.Length);
        // The CRC covers the type and the data but not the length, which is why both were gathered
        // into body first.
        BigEndian(s, Crc(body, 0, body.Length));
    }

    public static byte[] Png(int width, int height)
    {
        var header = new MemoryStream();
        BigEndian(header, (uint)width);
        BigEndian(header, (uint)height);
        header.Write(new byte[] { 8, 6, 0, 0, 0 }, 0, 5);
        var pixels = new MemoryStream();
        // leaveOpen true keeps pixels readable after the using block, and disposing the zlib
        // stream flushes its last block, so pixels.ToArray must come after it.
        using (var z = new ZLibStream(pixels, CompressionLevel.Optimal, true))
        {
            // One scanline is a filter byte (0, no filter) followed by four bytes per pixel, all
            // zero; width 64 gives 1 + 256 = 257 bytes.
            var row = new byte[1 + width * 4];
            for (int y = 0; y < height; y++) z.Write(row, 0, row.Length);
        }
        var png = new MemoryStream();
        png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
        Chunk(png, "IHDR", header.ToArray());
        Chunk(png, "IDAT", pixels.ToArray());
        Chunk(png, "IEND", new byte[0]);
        return png.ToArray();
    }

    /// <summary>One MPEG-1 layer III frame (128 kbit/s, 44.1 kHz) whose data is all zero: silence.</summary>
    public static byte[] Mp3()
    {
        var frame = new byte[417];
        frame[0] = 0xFF; frame[1] = 0xFB; frame[2] = 0x90; frame[3] = 0x64;
        return frame;
    }

    public static void Write(string path, byte[] data)
    {
        // This runs even when the file already exists, so a missing folder is still created.
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        // An existing file is never overwritten, so running again keeps whatever is already at
        // that path.
        if (!File.Exists(path)) File.WriteAllBytes(path, data);
    }
}
