namespace TelteLor.Net
{
    // A receive buffer: bytes [0, offset) hold data not yet made into packets.
    public class NetBuffer
    {
        public byte[] buffer;
        public int offset;
        public int capacity;

        public NetBuffer()
        {
            capacity = 4096;
            buffer = new byte[capacity];
        }
    }
}
