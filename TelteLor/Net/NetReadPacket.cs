using System.Text;

namespace TelteLor.Net
{
    // Reads one packet written by NetWritePacket, in place in the receive buffer.
    public struct NetReadPacket
    {
        public int type;
        byte[] buffer;
        int pos;
        int end;

        // False when the bytes are not one whole packet.
        public bool Create(ref byte[] buf, int offset, int size)
        {
            int packet_size = 0;
            int used = Util.ReadCompactU16(ref buf, offset, size, ref packet_size);
            if (used == 0 || packet_size != size)
                return false;

            buffer = buf;
            pos = offset + used;
            end = offset + size;
            used = Util.ReadCompactU16(ref buf, pos, end - pos, ref type);
            if (used == 0)
                return false;
            pos += used;
            return true;
        }

        public string ReadString()
        {
            int length = 0;
            pos += Util.ReadCompactU16(ref buffer, pos, end - pos, ref length);
            string s = Encoding.UTF8.GetString(buffer, pos, length);
            pos += length;
            return s;
        }
    }
}
