/*
 * Covers two separate areas. One test connects an AsyncSocket subclass to a loopback TcpListener,
 * checks that a written packet arrives byte for byte and parses back with NetReadPacket, then
 * sends it back in two pieces to show the client waits for the whole packet. The other swaps in a
 * small MultiLangTable and checks lookups, formatting, revision counting and language changes,
 * restoring the previous table in finally.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using TelteLor.Net;
using TelteLor.UI;
using Xunit;

public class TelteLorNetTests
{
	/// <summary>
	/// Records the type and two strings of each packet; the events let the test thread wait, with a
	/// timeout, for the socket callbacks.
	/// </summary>
	class EchoClient : AsyncSocket
	{
		public List<string> received = new List<string>();
		public int received_type;
		public ManualResetEventSlim got = new ManualResetEventSlim();
		public ManualResetEventSlim connect_done = new ManualResetEventSlim();
		public ManualResetEventSlim ended = new ManualResetEventSlim();

		protected override void ConnectComplete(IAsyncResult ar)
		{
			// The base runs first, so its connection handling is done before connect_done wakes
			// the test, which then reads connected.
			base.ConnectComplete(ar);
			connect_done.Set();
		}

		protected override void ProcessSinglePacket(ref NetReadPacket packet)
		{
			received_type = packet.type;
			// Exactly two strings are read, matching what the test writes.
			received.Add(packet.ReadString());
			received.Add(packet.ReadString());
			got.Set();
		}

		protected override void ShutdownFinished()
		{
			ended.Set();
		}
	}

	[Fact]
	public void PacketWrittenByAsyncSocketArrivesAndIsReadBack()
	{
		// Port 0 lets the system pick a free port, which is then read back from LocalEndpoint.
		TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		int port = ((IPEndPoint)listener.LocalEndpoint).Port;

		EchoClient client = new EchoClient();
		client.ConnectToServer("127.0.0.1", port);
		// AcceptTcpClient blocks until the client's connect reaches the listener.
		using (TcpClient peer = listener.AcceptTcpClient())
		{
			Assert.True(client.connect_done.Wait(5000));
			Assert.True(client.connected);

			// Two strings, the second long enough (200 bytes) to need the two-byte sizes.
			string long_text = new string('x', 200);
			NetWritePacket packet = new NetWritePacket(129);
			packet.WriteString("{\"type\":\"chat_req\",\"msg\":\"안녕\"}");
			packet.WriteString(long_text);
			client.WritePacket(packet);

			NetworkStream stream = peer.GetStream();
			List<byte> expected = new List<byte>();
			// AppendPacketData yields the bytes the packet should put on the wire, used as the
			// expected value.
			packet.AppendPacketData(ref expected);
			byte[] wire = new byte[expected.Count];
			int read = 0;
			// Read may return fewer bytes than asked, so reading repeats until the buffer is full.
			while (read < wire.Length)
				read += stream.Read(wire, read, wire.Length - read);
			Assert.Equal(expected.ToArray(), wire);

			int size = 0;
			// The return value is how many bytes the size prefix took, 2 here, and size receives
			// the whole packet length, prefix included.
			Assert.Equal(2, TelteLor.Net.Util.ReadCompactU16(ref wire, 0, wire.Length, ref size));
			Assert.Equal(wire.Length, size);

			NetReadPacket server_read = new NetReadPacket();
			Assert.True(server_read.Create(ref wire, 0, wire.Length));
			Assert.Equal(129, server_read.type);
			Assert.Equal("{\"type\":\"chat_req\",\"msg\":\"안녕\"}", server_read.ReadString());
			Assert.Equal(long_text, server_read.ReadString());
			// One byte short of the full packet, Create refuses it.
			Assert.False(server_read.Create(ref wire, 0, wire.Length - 1));

			// Echoed back in two pieces: the client joins them before reading.
			stream.Write(wire, 0, 3);
			stream.Flush();
			// After 100 ms with only 3 bytes sent, no packet has been handed to
			// ProcessSinglePacket.
			Thread.Sleep(100);
			Assert.False(client.got.IsSet);
			stream.Write(wire, 3, wire.Length - 3);
			Assert.True(client.got.Wait(5000));
			Assert.Equal(129, client.received_type);
			Assert.Equal(long_text, client.received[1]);
		}

		// The peer closed: the client sees the connection end.
		Assert.True(client.ended.Wait(5000));
		Assert.False(client.connected);
		listener.Stop();
	}

	/// <summary>
	/// Has text only for LEVEL, in a Korean and a non-Korean form, and lacks Japanese.
	/// </summary>
	class TableOfTwo : MultiLangTable
	{
		public override string GetString(string id, MultiLangType lang)
		{
			if (id == "LEVEL")
				return lang == MultiLangType.KOREAN ? "레벨 {0}" : "Lv.{0}";
			return id;
		}

		public override bool HasString(string id, MultiLangType lang)
		{
			return id == "LEVEL";
		}

		public override bool HasLanguage(MultiLangType lang)
		{
			return lang != MultiLangType.JAPANESE;
		}
	}

	[Fact]
	public void MultiLangTableAnswersForTheCurrentLanguage()
	{
		MultiLangTable before = MultiLangTable.instance;
		try
		{
			// Before the game's table is parsed every id answers itself.
			Assert.Equal("LEVEL", MultiLangTable.GetString("LEVEL"));
			Assert.False(MultiLangTable.HasString("LEVEL"));

			// A new table moves the revision on, so labels shown before it fetch their text again.
			int revision = MultiLangTable.revision_id;
			// Assigning instance raises revision_id by exactly one.
			MultiLangTable.instance = new TableOfTwo();
			Assert.Equal(revision + 1, MultiLangTable.revision_id);
			Assert.Equal("레벨 {0}", MultiLangTable.GetString("LEVEL"));
			// Arguments fill the {0} placeholder of the looked-up text.
			Assert.Equal("레벨 7", MultiLangTable.GetString("LEVEL", 7));
			Assert.True(MultiLangTable.HasString("LEVEL"));
			Assert.Equal("ko", MultiLangTable.instance.GetLanguageCode());

			// A successful language change raises revision_id once more.
			MultiLangTable.ChangeLanguage(MultiLangType.ENGLISH);
			Assert.Equal(revision + 2, MultiLangTable.revision_id);
			Assert.Equal(MultiLangType.ENGLISH, MultiLangTable.GetCurLanguage());
			Assert.Equal(1, MultiLangTable.GetCurLanguageIndex());
			Assert.Equal("Lv.7", MultiLangTable.GetString("LEVEL", "7"));
			Assert.Equal("en", MultiLangTable.instance.GetLanguageCode());

			// A language the table lacks is refused.
			MultiLangTable.ChangeLanguage(MultiLangType.JAPANESE);
			Assert.Equal(MultiLangType.ENGLISH, MultiLangTable.GetCurLanguage());
			// An unknown id comes back unchanged, and the extra arguments have no placeholder to
			// fill.
			Assert.Equal("UNKNOWN_ID", MultiLangTable.GetString("UNKNOWN_ID", 1, 2));
		}
		finally
		{
			MultiLangTable.instance = before;
		}
	}
}
