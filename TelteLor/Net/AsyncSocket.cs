/*
 * Runs a TCP connection whose receive and send paths are chains of asynchronous callbacks on
 * socket threads. ConnectToServer resolves the host and connects; ConnectComplete then starts a
 * receive loop that cuts the byte stream into packets and hands each to the subclass's
 * ProcessSinglePacket. Writes are batched in pending_list, guarded by its lock and the sending
 * flag, so at most one BeginSend is outstanding. Failures funnel into Shutdown, which closes the
 * socket and calls ShutdownFinished once.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;

namespace TelteLor.Net
{
    // TCP packet connection; the callbacks run on socket threads.
    public abstract class AsyncSocket
    {
        protected Socket socket;
        public bool connected;

        NetBuffer recv_buffer = new NetBuffer();
        List<NetWritePacket> pending_list = new List<NetWritePacket>();
        bool sending;

        public void ConnectToServer(string ip, int port)
        {
            try
            {
                IPAddress[] addresses = Dns.GetHostAddresses(ip);
                // Only the first resolved address is tried.
                socket = new Socket(addresses[0].AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                socket.BeginConnect(new IPEndPoint(addresses[0], port), new AsyncCallback(ConnectComplete), socket);
            }
            catch (Exception e)
            {
                Debug.LogError("ConnectToServer Exception : " + e.Message);
                Shutdown();
            }
        }

        protected virtual void ConnectComplete(IAsyncResult ar)
        {
            Socket s = (Socket)ar.AsyncState;
            try
            {
                s.EndConnect(ar);
                connected = true;
                StartReceive(s);
            }
            catch (Exception e)
            {
                Debug.LogError("ConnectComplete Exception : " + e.Message);
                Shutdown();
            }
        }

        protected virtual void ShutdownFinished()
        {
        }

        protected abstract void ProcessSinglePacket(ref NetReadPacket packet);

        public void Shutdown()
        {
            // Takes the socket atomically, so when receive and send callbacks fail together only
            // one caller closes it and ShutdownFinished runs once per connection.
            Socket s = Interlocked.Exchange(ref socket, null);
            if (s == null)
                return;

            connected = false;
            try
            {
                if (s.Connected)
                    s.Shutdown(SocketShutdown.Both);
                s.Close();
            }
            catch (Exception) {}

            ShutdownFinished();
        }

        void StartReceive(Socket s)
        {
            // Receives into the free space after the leftover bytes, so a partial packet is
            // completed in place.
            s.BeginReceive(recv_buffer.buffer, recv_buffer.offset, recv_buffer.capacity - recv_buffer.offset, SocketFlags.None, new AsyncCallback(ReceiveComplete), s);
        }

        void ReceiveComplete(IAsyncResult ar)
        {
            Socket s = (Socket)ar.AsyncState;
            try
            {
                int received_size = s.EndReceive(ar);
                // Zero bytes means the peer closed the connection.
                if (received_size == 0)
                {
                    Shutdown();
                    return;
                }

                // Whole packets are handed on; a partial one moves to the buffer's start.
                int offset = 0;
                int size = recv_buffer.offset + received_size;
                while (size > 0)
                {
                    int packet_size = 0;
                    int used = Util.ReadCompactU16(ref recv_buffer.buffer, offset, size, ref packet_size);
                    // Stops when the size prefix is incomplete or the whole packet has not arrived
                    // yet; the leftover waits for the next receive.
                    if (used == 0 || packet_size > size)
                        break;

                    NetReadPacket packet = new NetReadPacket();
                    if (packet.Create(ref recv_buffer.buffer, offset, packet_size))
                        ProcessSinglePacket(ref packet);
                    else
                        Debug.LogError("create NetPacket fail !");

                    offset += packet_size;
                    size -= packet_size;
                }

                // Example: 4096 bytes held and 4000 consumed, so the 96-byte tail moves to index 0
                // and offset becomes 96.
                if (offset > 0 && size > 0)
                    Buffer.BlockCopy(recv_buffer.buffer, offset, recv_buffer.buffer, 0, size);
                recv_buffer.offset = size;

                // A full buffer with no whole packet means one packet is larger than the buffer,
                // so capacity doubles from 4096 to 8192 and the bytes already held are kept.
                if (recv_buffer.offset >= recv_buffer.capacity)
                {
                    byte[] new_buffer = new byte[recv_buffer.capacity * 2];
                    Buffer.BlockCopy(recv_buffer.buffer, 0, new_buffer, 0, recv_buffer.capacity);
                    recv_buffer.capacity *= 2;
                    recv_buffer.buffer = new_buffer;
                }

                StartReceive(s);
            }
            catch (Exception e)
            {
                // A socket closed by Shutdown ends its pending receive with an exception too.
                if (socket != null)
                    Debug.LogError("ReceiveComplete Exception : " + e.Message);
                Shutdown();
            }
        }

        // Queued while a send is running; dropped when not connected.
        public void WritePacket(NetWritePacket packet)
        {
            Socket s = socket;
            if (s == null || connected == false)
                return;

            // The lock makes adding the packet and checking sending one step, so a send that
            // finishes on another thread cannot clear sending between them and strand the packet.
            lock (pending_list)
            {
                pending_list.Add(packet);
                if (sending)
                    return;
                sending = true;
            }
            StartWrite(s);
        }

        void StartWrite(Socket s)
        {
            List<byte> data = new List<byte>();
            // All queued packets go out as one buffer; the list is cleared inside the lock, so
            // packets added later wait for the next round.
            lock (pending_list)
            {
                if (pending_list.Count == 0)
                {
                    sending = false;
                    return;
                }
                foreach (NetWritePacket p in pending_list)
                {
                    p.AppendPacketData(ref data);
                }
                pending_list.Clear();
            }

            try
            {
                byte[] send_buffer = data.ToArray();
                s.BeginSend(send_buffer, 0, send_buffer.Length, SocketFlags.None, new AsyncCallback(WriteComplete), s);
            }
            catch (Exception e)
            {
                Debug.LogError("StartWrite Exception : " + e.Message);
                Shutdown();
            }
        }

        void WriteComplete(IAsyncResult ar)
        {
            Socket s = (Socket)ar.AsyncState;
            try
            {
                s.EndSend(ar);
            }
            catch (Exception e)
            {
                Debug.LogError("WriteComplete Exception : " + e.Message);
                Shutdown();
                return;
            }
            // Loops back to send whatever was queued during this send; StartWrite clears sending
            // once the queue is empty.
            StartWrite(s);
        }
    }
}
