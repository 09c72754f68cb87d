using System.Collections.Generic;
using System.Text;

namespace TelteLor.Net
{
    // Wire form: compact size, compact type, fields (strings: compact length + UTF-8).
    public class NetWritePacket
    {
        int type;
        List<byte> data = new List<byte>();

        public NetWritePacket(int type)
        {
            this.type = type;
        }

        public void WriteString(string s)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(s);
            Util.WriteCompactU16(data, bytes.Length);
            data.AddRange(bytes);
        }

        public void AppendPacketData(ref List<byte> list)
        {
            List<byte> body = new List<byte>();
            Util.WriteCompactU16(body, type);
            body.AddRange(data);

            // The size counts its own bytes too.
            int size = body.Count + 1;
            if (size >= 0x80)
                size++;
            Util.WriteCompactU16(list, size);
            list.AddRange(body);
        }
    }
}
