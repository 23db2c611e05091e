using System.Numerics;

namespace TalbeRia.ControlPanel;

/// <summary>
/// The fake's held picture for the report preview: 300×169 grey JPEGs made at start, so the fake
/// needs no image file. Each 8×8 block is one flat shade, which a baseline JPEG carries in its DC
/// term alone.
/// </summary>
public static class SamplePreview
{
    private const int Width = 300, Height = 169, Columns = (Width + 7) / 8, Rows = (Height + 7) / 8;

    /// <summary>Sharp diagonal stripes, what a cleared preview shows.</summary>
    public static byte[] Clear { get; } = Encode(Stripes);

    /// <summary>The same stripes averaged over neighbouring blocks, what a blurred preview shows.</summary>
    public static byte[] Blurred { get; } = Encode((x, y) =>
        (int)Enumerable.Range(-1, 3).SelectMany(dx => Enumerable.Range(-1, 3), (dx, dy) => Stripes(x + dx, y + dy)).Average());

    private static int Stripes(int x, int y) => (x + y + 64) / 3 % 2 == 0 ? 210 : 60;

    private static byte[] Encode(Func<int, int, int> shade)
    {
        List<byte> bytes = [0xFF, 0xD8];
        // A quantizer of 1, so a block's DC term is its shade offset times 8.
        Segment(bytes, 0xDB, [0, .. Enumerable.Repeat((byte)1, 64)]);
        Segment(bytes, 0xC0, [8, Height >> 8, Height & 255, Width >> 8, Width & 255, 1, 1, 0x11, 0]);
        // DC categories 0–11 take 4-bit codes equal to the category; AC has only end-of-block, "0".
        Segment(bytes, 0xC4, [0x00, 0, 0, 0, 12, .. new byte[12], 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11]);
        Segment(bytes, 0xC4, [0x10, 1, .. new byte[15], 0]);
        Segment(bytes, 0xDA, [1, 1, 0, 0, 63, 0]);
        int bits = 0, count = 0, previous = 0;
        void Put(int value, int length)
        {
            for (var bit = length - 1; bit >= 0; bit--)
            {
                bits = bits << 1 | (value >> bit & 1);
                if (++count < 8) continue;
                bytes.Add((byte)bits);
                if (bits == 0xFF) bytes.Add(0);
                bits = count = 0;
            }
        }
        for (var y = 0; y < Rows; y++)
        {
            for (var x = 0; x < Columns; x++)
            {
                var dc = (shade(x, y) - 128) * 8;
                var diff = dc - previous;
                previous = dc;
                var category = diff == 0 ? 0 : 32 - BitOperations.LeadingZeroCount((uint)Math.Abs(diff));
                Put(category, 4);
                Put(diff < 0 ? diff + (1 << category) - 1 : diff, category);
                Put(0, 1);
            }
        }
        Put(0xFF, (8 - count) % 8);
        bytes.AddRange([0xFF, 0xD9]);
        return [.. bytes];
    }

    private static void Segment(List<byte> bytes, byte marker, byte[] body)
    {
        bytes.AddRange([0xFF, marker, (byte)((body.Length + 2) >> 8), (byte)(body.Length + 2)]);
        bytes.AddRange(body);
    }
}
