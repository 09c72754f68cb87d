using System.Collections.Generic;

namespace TelteLor.Net
{
    // The wire's compact uint16: below 0x80 one byte, else two bytes (0x80 | high, low), up to 0x7fff.
    public static class Util
    {
        // Returns the bytes the number takes, 0 when fewer than that are in size; value gets it.
        public static int ReadCompactU16(ref byte[] buf, int offset, int size, ref int value)
        {
            if (size < 1)
                return 0;
            if ((buf[offset] & 0x80) == 0)
            {
                value = buf[offset];
                return 1;
            }
            if (size < 2)
                return 0;
            value = ((buf[offset] & 0x7f) << 8) | buf[offset + 1];
            return 2;
        }

        public static void WriteCompactU16(List<byte> list, int value)
        {
            if (value < 0x80)
            {
                list.Add((byte)value);
                return;
            }
            list.Add((byte)(0x80 | (value >> 8)));
            list.Add((byte)(value & 0xff));
        }
    }
}
