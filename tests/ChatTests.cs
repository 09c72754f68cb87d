using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ChatServer;
using GarriNex.ChatTest;
using GarriNex.MainUI;
using TelteLor.MiniJSON;
using TelteLor.Net;
using UnityEngine;
using Xunit;

// The chat client and the ChatTest bots against the chat server's stand-in, their address and token from the game server's stand-in.
public class ChatTests : IDisposable
{
	readonly GameServerFixture f = new GameServerFixture();
	readonly ChatServerStandIn chat = new ChatServerStandIn();

	public ChatTests()
	{
		chat.Start(0);
		chat.game_server = f.server;
		f.server.ChatPort = chat.Port;
	}

	public void Dispose()
	{
		chat.Stop();
		f.Dispose();
	}

	// Frames with a little real time between them: the replies come over sockets.
	static bool Run(Func<bool> done, int frames)
	{
		return Engine.RunUntil(() => { Thread.Sleep(1); return done(); }, frames);
	}

	// UI_Chat_Client as UI_Chat wires it: every message goes to the handle (from the socket's thread too). Deaf, it drops what the server sends.
	class ChatProbe : UI_Chat_Client
	{
		public readonly List<JsonDic> seen = new List<JsonDic>();
		public volatile bool deaf;

		public Step Now { get { return step; } }

		public void Listen()
		{
			SetMessageHandle(m => { lock (seen) seen.Add(m); });
		}

		public JsonDic Find(string sub_type, string key, string value)
		{
			lock (seen)
				return seen.FindLast(m => m.GetString("sub_type") == sub_type && m.GetString(key) == value);
		}

		protected override void ProcessSinglePacket(ref NetReadPacket packet)
		{
			if (!deaf)
				base.ProcessSinglePacket(ref packet);
		}
	}

	// Another member of the channel: a ChatTest bot's socket, certified with a token the game server handed out.
	class Member
	{
		public ChatTest_Client.ChatSocket socket = new ChatTest_Client.ChatSocket();
		public ChatTest_Client.ChatData data = new ChatTest_Client.ChatData();
		public ChatTest_Client.ConnectionStatus status = new ChatTest_Client.ConnectionStatus();

		public Member(int port, string name, string token)
		{
			data.token = token;
			data.name = name;
			socket.Data = data;
			socket.ConnStatus = status;
			socket.ChangeStatus = new ChatTest_Client.ChangeServerStatus();
			socket.ConnectToServer("127.0.0.1", port);
			Assert.True(SpinWait.SpinUntil(() => status.ConnectSuccess, 5000));
			socket.SendCertificateMsg();
		}

		// The socket's thread fills the queue unlocked: a copy taken meanwhile may fail, then it is read again next frame.
		public bool Got(string text)
		{
			try { return Array.Exists(data.chat_list.ToArray(), m => m != null && m.Contains(text)); }
			catch (Exception) { return false; }
		}
	}

	ChatProbe SignedInChat(bool in_channel = true)
	{
		Assert.Equal("ok", f.SignIn());
		JsonDic result = new JsonDic();
		Assert.True(f.Run(f.Client.CreatePcReq("Robin", 2, result)));
		ChatProbe c = new GameObject("chat").AddComponent<ChatProbe>();
		c.Listen();
		c.Check_n_Connect();
		if (in_channel)
			Assert.True(Run(() => c.Now == UI_Chat_Client.Step.InChannel, 600));
		return c;
	}

	[Fact]
	public void ChatClientCertifiesChatsAndChangesChannel()
	{
		ChatProbe c = SignedInChat();
		Assert.Equal(1, c.GetCurrentChannel());
		Assert.NotNull(c.Find("client_system", "msg", "CHAT_MESSAGE_CONNECT_SUCCESS"));
		// Certified with the token enter_chat_server_req gave, and the character's name and class.
		JsonDic certificate;
		lock (chat.Received)
			certificate = chat.Received[0];
		Assert.Equal("certificate_client", certificate.GetString("sub_type"));
		Assert.Equal(f.Account.ruid, certificate.GetString("token"));
		Assert.Equal("Robin", certificate.GetString("name"));
		Assert.Equal(2, certificate.GetInt("class_type"));

		Member other = new Member(chat.Port, "Bot", f.Account.ruid);
		Assert.True(Run(() => c.Find("enter_game_channel_others", "name", "Bot") != null, 300));

		// A line goes to everyone in the channel, back to the sender too (UI_Chat shows its own lines then).
		c.SendChatMessage("hello");
		Assert.True(Run(() => c.Find("local_chat", "msg", "hello") != null && other.Got("\"msg\":\"hello\""), 300));
		JsonDic mine = c.Find("local_chat", "msg", "hello");
		Assert.Equal("Robin", mine.GetString("sender"));
		Assert.Equal(2, mine.GetInt("class_type"));

		// A notice from the server reaches everyone.
		chat.Notice("maintenance at 6");
		Assert.True(Run(() => c.Find("notice", "msg", "maintenance at 6") != null && other.Got("maintenance at 6"), 300));

		// A refused change keeps the connection and the channel.
		c.TryToChangeChannel(0);
		Assert.True(Run(() => c.Now == UI_Chat_Client.Step.InChannel && c.Find("change_game_channel", "result", "error") != null, 300));
		Assert.Equal(1, c.GetCurrentChannel());

		// An accepted one names the server and token to certify with again; channel 1 sees it leave.
		c.TryToChangeChannel(3);
		Assert.True(Run(() => c.Now == UI_Chat_Client.Step.InChannel && c.GetCurrentChannel() == 3, 600));
		Assert.True(Run(() => other.Got("leave_game_channel_others"), 100));
		c.SendChatMessage("in three");
		Assert.True(Run(() => c.Find("local_chat", "msg", "in three") != null, 300));
		Assert.False(other.Got("in three"));
		other.socket.Shutdown();
	}

	// A channel change the server never answers times out after 10 seconds; the client then disconnects, connects again 5 seconds later and chats.
	[Fact]
	public void UnansweredChannelChangeReconnects()
	{
		ChatProbe c = SignedInChat();
		c.deaf = true;
		c.TryToChangeChannel(3);
		Assert.True(Run(() => c.Now == UI_Chat_Client.Step.WaitReconnect, 600));
		c.deaf = false;
		Assert.True(Run(() => c.Now == UI_Chat_Client.Step.InChannel, 600));
		c.SendChatMessage("back");
		Assert.True(Run(() => c.Find("local_chat", "msg", "back") != null, 300));
	}

	[Fact]
	public void MadeUpTokenIsNotLetIntoAChannel()
	{
		JsonDic made_up = new JsonDic { { "ip", "127.0.0.1" }, { "port", chat.Port }, { "token", "made-up" } };
		f.server.AnswerNext("enter_chat_server_req", new JsonDic { { "result", "ok" }, { "_chat", made_up } });
		// The made-up certificate gets no entry: the client's wait runs out, and it asks the game server again.
		ChatProbe c = SignedInChat();
		Assert.NotNull(c.Find("client_system", "msg", "CHAT_MESSAGE_DISCONNECTED"));
		lock (chat.Received)
			Assert.Equal(new[] { "made-up", f.Account.ruid }, chat.Received.ConvertAll(m => m.GetString("token")).ToArray());
		Assert.Equal(2, f.server.CountReceived("enter_chat_server_req"));
	}

	[Fact]
	public void ChatTestBotsSignInChatAndChangeServer()
	{
		GameObject go = new GameObject("chat_test");
		ChatTestControl control = go.AddComponent<ChatTestControl>();
		control.server_ip = f.server.Address;
		control.bot_count = 1;
		Engine.RunFrame();
		Engine.PressButton("Start");
		Assert.True(Run(() => go.transform.childCount == 2, 30));
		ChatTest_Client[] bots = go.GetComponentsInChildren<ChatTest_Client>();
		Assert.Equal(new[] { "chatbot_0", "chatbot_1" }, Array.ConvertAll(bots, b => b.name));

		// Each bot signs in, enters chat with the game server's token, lands in channel 1, then asks
		// for another channel and certifies again on the server the notify names.
		Dictionary<ChatTest_Client, List<string>> history = new Dictionary<ChatTest_Client, List<string>>();
		foreach (ChatTest_Client b in bots)
			history[b] = new List<string>();
		Func<ChatTest_Client, bool> changed = b =>
		{
			List<string> h = history[b];
			int asked = h.FindLastIndex(s => s.StartsWith("Change Channel To : "));
			return h.Contains("Certificate Complete : 1") && asked >= 0
				&& h.FindLastIndex(s => s == "Channel : " + h[asked].Substring(20)) > asked && b.IsConnected();
		};
		Assert.True(Run(() =>
		{
			foreach (ChatTest_Client b in bots)
				if (history[b].Count == 0 || history[b][history[b].Count - 1] != b.status)
					history[b].Add(b.status);
			return Array.TrueForAll(bots, b => changed(b));
		}, 3000));
		Assert.True(f.server.CountReceived("enter_chat_server_req") >= 2);

		// Stop destroys the bots (their OnDestroy shuts their sockets).
		Engine.PressButton("Stop");
		Engine.RunFrame();
		Assert.Equal(0, go.transform.childCount);
		Assert.True(bots[0] == null);
	}

	// Stop pressed while the bots are still being spawned 0.1 s apart: the spawning ends with it, and no bot is left.
	[Fact]
	public void ChatTestStopWhileSpawningLeavesNoBots()
	{
		GameObject go = new GameObject("chat_test");
		ChatTestControl control = go.AddComponent<ChatTestControl>();
		control.server_ip = f.server.Address;
		control.bot_count = 5;
		Engine.RunFrame();
		Engine.PressButton("Start");
		Engine.RunFrame();
		Assert.Equal(1, go.transform.childCount);

		Engine.PressButton("Stop");
		Engine.RunFrame();
		for (int i = 0; i < 30; i++)
			Engine.RunFrame();
		Assert.Equal(0, go.transform.childCount);
	}

	[Fact]
	public void DroppedConnectionIsSeenAndHandled()
	{
		ChatProbe c = SignedInChat();
		Member other = new Member(chat.Port, "Bot", f.Account.ruid);
		ChatTest_Client bot = ChatTest_Client.Spawn(new GameObject("bots").transform, f.server.Address, 5);
		List<string> history = new List<string>();
		Func<bool> track = () =>
		{
			if (history.Count == 0 || history[history.Count - 1] != bot.status)
				history.Add(bot.status);
			return true;
		};
		Assert.True(Run(() => track() && other.Got("enter_game_channel") && bot.status == "Certificate Complete : 1", 600));

		// A ChatTest socket reports Disconnected; the chat client tells the user and waits 5 seconds;
		// the bot drops its socket and signs in again from the start.
		history.Clear();
		chat.Drop();
		Assert.True(Run(() => track() && other.status.Disconnected && c.Now == UI_Chat_Client.Step.WaitReconnect, 300));
		Assert.False(other.socket.IsConnected());
		Assert.NotNull(c.Find("client_system", "msg", "CHAT_MESSAGE_DISCONNECTED"));
		float dropped = Time.time;

		// Then the client asks the game server for the chat address again and certifies anew.
		Assert.True(Run(() => track() && c.Now == UI_Chat_Client.Step.InChannel, 600));
		Assert.True(Time.time - dropped >= 5f);
		Assert.Equal(1, c.GetCurrentChannel());
		Assert.True(Run(() => track() && history.LastIndexOf("Certificate Complete : 1") > history.IndexOf("GWAS Login") && history.Contains("GWAS Login"), 300));
		lock (f.server.Requests)
			Assert.Equal(2, f.server.Requests.FindAll(r => r.GetString("message_id") == "enter_chat_server_req" && r.GetString("account_id") == f.Client.GetAccountId()).Count);
	}

	// Nothing listens at the chat address: the user is told the connect failed, not that it succeeded.
	[Fact]
	public void RefusedConnectIsReportedAsAFailure()
	{
		TcpListener closed = new TcpListener(IPAddress.Loopback, 0);
		closed.Start();
		f.server.ChatPort = ((IPEndPoint)closed.LocalEndpoint).Port;
		closed.Stop();
		ChatProbe c = SignedInChat(in_channel: false);
		Assert.True(Run(() => c.Find("client_system", "msg", "CHAT_MESSAGE_CONNECT_FAIL") != null
			|| c.Find("client_system", "msg", "CHAT_MESSAGE_CONNECT_SUCCESS") != null, 600));
		Assert.True(Run(() => c.Now == UI_Chat_Client.Step.WaitReconnect, 300));
		Assert.NotNull(c.Find("client_system", "msg", "CHAT_MESSAGE_CONNECT_FAIL"));
		Assert.Null(c.Find("client_system", "msg", "CHAT_MESSAGE_CONNECT_SUCCESS"));
	}
}
