// The chat server's plain stand-in: a TCP listener on 127.0.0.1 that answers the packets UI_Chat_Client and ChatTest_Client write.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using GameServer;
using TelteLor.MiniJSON;
using TelteLor.Net;

namespace ChatServer
{
	public class ChatServerStandIn : IDisposable
	{
		public int Port;
		public int first_channel = 1;
		// Whose enter_chat_server_req tokens (an account's ruid) it certifies.
		public GameServerStandIn game_server;
		public readonly List<JsonDic> Received = new List<JsonDic>();

		TcpListener listener;
		List<Peer> peers = new List<Peer>();
		Dictionary<string, int> channel_tokens = new Dictionary<string, int>();

		class Peer
		{
			public Socket socket;
			public int channel = -1;
			public int user_uid;
			public string name;
			public int class_type;
		}

		// port 0 takes a free loopback port; Port tells which.
		public void Start(int port)
		{
			listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			Port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.BeginAcceptSocket(Accept, null);
		}

		public void Stop()
		{
			listener.Stop();
			Drop();
		}

		public void Dispose()
		{
			Stop();
		}

		// Closes every connection, as a server that goes away would.
		public void Drop()
		{
			lock (peers)
			{
				foreach (Peer p in peers)
				{
					try
					{
						p.socket.Shutdown(SocketShutdown.Both);
					}
					catch (Exception) {}
				}
			}
		}

		public void Notice(string msg)
		{
			lock (peers)
			{
				foreach (Peer p in peers)
					if (p.channel >= 0)
						Send(p, 129, Message("chat_notify", "notice", "msg", msg));
			}
		}

		void Accept(IAsyncResult ar)
		{
			Peer peer = new Peer();
			try
			{
				peer.socket = listener.EndAcceptSocket(ar);
				listener.BeginAcceptSocket(Accept, null);
			}
			catch (Exception)
			{
				return;
			}
			lock (peers)
				peers.Add(peer);
			Thread thread = new Thread(() => Serve(peer));
			thread.IsBackground = true;
			thread.Start();
		}

		void Serve(Peer peer)
		{
			byte[] buffer = new byte[4096];
			int filled = 0;
			while (true)
			{
				int received = 0;
				try
				{
					received = peer.socket.Receive(buffer, filled, buffer.Length - filled, SocketFlags.None);
				}
				catch (Exception) {}
				if (received == 0)
					break;

				filled += received;
				int offset = 0;
				int size = 0;
				while (Util.ReadCompactU16(ref buffer, offset, filled - offset, ref size) > 0 && size <= filled - offset)
				{
					NetReadPacket packet = new NetReadPacket();
					if (packet.Create(ref buffer, offset, size))
						Handle(peer, packet.type, packet.ReadString());
					offset += size;
				}
				Buffer.BlockCopy(buffer, offset, buffer, 0, filled - offset);
				filled -= offset;
				if (filled == buffer.Length)
					Array.Resize(ref buffer, buffer.Length * 2);
			}

			lock (peers)
			{
				peers.Remove(peer);
				peer.socket.Close();
				ToOthers(peer, Message("system_notify", "leave_game_channel_others", "user_uid", peer.user_uid, "name", peer.name));
			}
		}

		void Handle(Peer peer, int type, string text)
		{
			JsonDic json = Json.Deserialize(text) as JsonDic;
			string sub_type = json.GetString("sub_type");
			lock (Received)
				Received.Add(json);
			lock (peers)
			{
				if (sub_type == "certificate_client")
				{
					// The game server's token enters the first channel; one handed out here on a change enters its channel; no other enters.
					string token = json.GetString("token");
					int channel;
					if (token != null && channel_tokens.TryGetValue(token, out channel))
						channel_tokens.Remove(token);
					else if (HandedOut(token))
						channel = first_channel;
					else
						return;
					peer.user_uid = json.GetInt("user_uid");
					peer.name = json.GetString("name");
					peer.class_type = json.GetInt("class_type");
					peer.channel = channel;
					Send(peer, type, Message("system_notify", "enter_game_channel", "game_channel_id", channel));
					ToOthers(peer, Message("system_notify", "enter_game_channel_others", "user_uid", peer.user_uid, "name", peer.name));
				}
				else if (peer.channel < 0)
				{
					return;
				}
				else if (sub_type == "change_game_channel")
				{
					// The client reconnects to the ip and port given and certifies with the new token.
					int target = json.GetInt("game_channel_id");
					if (target < 1)
					{
						Send(peer, type, Message("system_ack", "change_game_channel", "result", "error", "error_msg", "invalid game channel"));
						return;
					}
					string token = Guid.NewGuid().ToString("N");
					channel_tokens[token] = target;
					Send(peer, type, Message("system_notify", "change_game_channel", "ip", "127.0.0.1", "port", Port, "token", token, "game_channel_id", target));
				}
				else if (sub_type == "local_chat")
				{
					// Everyone in the channel, the sender too: the client shows its own line when it comes back.
					JsonDic chat = Message("chat_notify", "local_chat", "sender", peer.name, "msg", json.GetString("msg"), "class_type", peer.class_type, "user_uid", peer.user_uid);
					Send(peer, type, chat);
					ToOthers(peer, chat);
				}
			}
		}

		bool HandedOut(string token)
		{
			if (game_server == null || token == null)
				return false;
			lock (game_server.Accounts)
				foreach (GameServerStandIn.Account a in game_server.Accounts.Values)
					if (a.ruid == token)
						return true;
			return false;
		}

		void ToOthers(Peer peer, JsonDic json)
		{
			foreach (Peer p in peers)
				if (p != peer && p.channel == peer.channel && p.channel >= 0)
					Send(p, 129, json);
		}

		static void Send(Peer peer, int type, JsonDic json)
		{
			NetWritePacket packet = new NetWritePacket(type);
			packet.WriteString(json.ConvertToString());
			List<byte> data = new List<byte>();
			packet.AppendPacketData(ref data);
			try
			{
				peer.socket.Send(data.ToArray());
			}
			catch (Exception) {}
		}

		static JsonDic Message(string type, string sub_type, params object[] fields)
		{
			JsonDic json = new JsonDic();
			json.Add("type", type);
			json.Add("sub_type", sub_type);
			for (int i = 0; i < fields.Length; i += 2)
				json.Add((string)fields[i], fields[i + 1]);
			return json;
		}
	}
}
