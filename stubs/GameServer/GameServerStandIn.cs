// The game server's plain stand-in: an HttpListener on 127.0.0.1 that decodes the client's "r" field and answers from a small in-memory account.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using GarriNex;
using TelteLor;
using TelteLor.MiniJSON;

namespace GameServer
{
	public partial class GameServerStandIn : IDisposable
	{
		public int Port;
		public int ProtocolVersion = 103;
		public int RefRevision = 1;
		public string RefDataDir = Path.Combine(AppContext.BaseDirectory, "ref_data");
		public string ChatIp = "127.0.0.1";
		public int ChatPort = SettingPort("GARRINEX_CHAT_SERVER", 10081);
		public readonly List<JsonDic> Requests = new List<JsonDic>();
		public readonly Dictionary<string, Account> Accounts = new Dictionary<string, Account>();

		HttpListener listener;
		Thread thread;
		readonly Dictionary<string, Func<Account, JsonDic, JsonDic>> handlers = new Dictionary<string, Func<Account, JsonDic, JsonDic>>();
		readonly Dictionary<string, Queue<JsonDic>> forced = new Dictionary<string, Queue<JsonDic>>();
		readonly Dictionary<string, int> http_failures = new Dictionary<string, int>();
		readonly Dictionary<string, List<JsonDic>> tables = new Dictionary<string, List<JsonDic>>();
		int next_uid = 1000;

		public GameServerStandIn()
		{
			AddSignInHandlers();
			AddItemHandlers();
			AddPlatformHandlers();
			AddContentHandlers();
		}

		// "host:port" in the setting; the port part, or the default.
		public static int SettingPort(string name, int default_port)
		{
			string v = Environment.GetEnvironmentVariable(name);
			int port;
			if (v != null && int.TryParse(v.Substring(v.LastIndexOf(':') + 1), out port))
				return port;
			return default_port;
		}

		public string Address { get { return "127.0.0.1:" + Port; } }

		// port 0 takes a free loopback port.
		public void Start(int port)
		{
			if (port == 0)
			{
				TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
			}
			Port = port;
			listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Start();
			thread = new Thread(Serve);
			thread.IsBackground = true;
			thread.Start();
		}

		public void Stop()
		{
			if (listener == null)
				return;
			listener.Close();
			listener = null;
		}

		public void Dispose()
		{
			Stop();
		}

		// The next request with this id gets this reply instead of its own (e.g. result "EHR04").
		public void AnswerNext(string message_id, JsonDic reply)
		{
			lock (forced)
			{
				if (!forced.ContainsKey(message_id))
					forced[message_id] = new Queue<JsonDic>();
				forced[message_id].Enqueue(reply);
			}
		}

		public void AnswerNext(string message_id, string result)
		{
			AnswerNext(message_id, Reply(result));
		}

		// The next request with this id fails with HTTP 500.
		public void FailNextHttp(string message_id)
		{
			lock (forced)
			{
				int n;
				http_failures.TryGetValue(message_id, out n);
				http_failures[message_id] = n + 1;
			}
		}

		public int CountReceived(string message_id)
		{
			lock (Requests)
				return Requests.FindAll(r => r.GetString("message_id") == message_id).Count;
		}

		void Serve()
		{
			HttpListener l = listener;
			while (l.IsListening)
			{
				HttpListenerContext ctx;
				try { ctx = l.GetContext(); }
				catch (Exception) { return; }
				try { Answer(ctx); }
				catch (Exception e)
				{
					Console.WriteLine("game server stand-in: " + e);
					ctx.Response.StatusCode = 500;
				}
				try { ctx.Response.Close(); }
				catch (Exception) { }
			}
		}

		void Answer(HttpListenerContext ctx)
		{
			if (AnswerCdn(ctx))
				return;
			if (ctx.Request.Url.AbsolutePath != "/GarriNex01/game")
			{
				ctx.Response.StatusCode = 404;
				return;
			}
			string body;
			using (StreamReader sr = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
				body = sr.ReadToEnd();
			string r = null;
			foreach (string pair in body.Split('&'))
			{
				if (pair.StartsWith("r="))
					r = WebUtility.UrlDecode(pair.Substring(2));
			}
			JsonDic req = Json.Deserialize(Decode(r)) as JsonDic;
			string message_id = req.GetString("message_id");
			lock (Requests)
				Requests.Add(req);

			JsonDic reply = null;
			lock (forced)
			{
				int n;
				if (http_failures.TryGetValue(message_id, out n) && n > 0)
				{
					http_failures[message_id] = n - 1;
					ctx.Response.StatusCode = 500;
					return;
				}
				Queue<JsonDic> q;
				if (forced.TryGetValue(message_id, out q) && q.Count > 0)
					reply = q.Dequeue();
			}

			string text;
			if (reply == null && message_id == "load_ref_table_data_slim_req")
			{
				text = File.ReadAllText(Path.Combine(RefDataDir, req.GetString("table_name") + ".json"));
			}
			else
			{
				if (reply == null)
					reply = Handle(message_id, req);
				text = reply.ConvertToString();
			}
			byte[] bytes = Encode(text);
			ctx.Response.ContentLength64 = bytes.Length;
			ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
		}

		JsonDic Handle(string message_id, JsonDic req)
		{
			Func<Account, JsonDic, JsonDic> h;
			if (!handlers.TryGetValue(message_id, out h))
				return Reply("invalid message");
			Account acc;
			lock (Accounts)
			{
				string id = req.GetString("account_id");
				if (!Accounts.TryGetValue(id, out acc))
				{
					acc = new Account();
					acc.account_id = id;
					acc.account_type = req.GetString("account_type");
					Accounts.Add(id, acc);
				}
			}
			lock (acc)
				return h(acc, req);
		}

		///////////////////////////////////////////////////////////////////////////////////
		// The protocol's codec, as the client writes and reads it (GarriNexSandBox._SendReq).

		static string Key { get { return GarriNexConst.GetInstance()._data_encrypt_key; } }

		public static string Decode(string encoded)
		{
			byte[] zipped = EncryptUtil.Decrypt(Convert.FromBase64String(encoded), Key);
			string text = Encoding.UTF8.GetString(Ionic.Zlib.GZipStream.UncompressBuffer(zipped));
			int end = text.IndexOf("###");
			return end < 0 ? text : text.Substring(0, end);
		}

		public static byte[] Encode(string text)
		{
			byte[] zipped = Ionic.Zlib.GZipStream.CompressBuffer(Encoding.UTF8.GetBytes(text + "###" + Sha1Hex(text)));
			return Encoding.UTF8.GetBytes(Convert.ToBase64String(EncryptUtil.Encrypt(zipped, Key)));
		}

		static string Sha1Hex(string text)
		{
			StringBuilder sb = new StringBuilder();
			using (SHA1 sha = SHA1.Create())
				foreach (byte b in sha.ComputeHash(Encoding.UTF8.GetBytes(text)))
					sb.Append(b.ToString("x2"));
			return sb.ToString();
		}

		///////////////////////////////////////////////////////////////////////////////////
		// Helpers for the handlers.

		static JsonDic Row(params object[] kv)
		{
			JsonDic d = new JsonDic();
			for (int i = 0; i + 1 < kv.Length; i += 2)
				d[(string)kv[i]] = kv[i + 1];
			return d;
		}

		static JsonDic Reply(string result, params object[] kv)
		{
			JsonDic d = Row(kv);
			d["result"] = result;
			return d;
		}

		static List<object> List(params object[] items)
		{
			return new List<object>(items);
		}

		long NewUid()
		{
			return Interlocked.Increment(ref next_uid);
		}

		static string Now()
		{
			return DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
		}

		// The rows of a shipped table as {column: value}, the key under "_key".
		public List<JsonDic> Table(string name)
		{
			lock (tables)
			{
				List<JsonDic> rows;
				if (tables.TryGetValue(name, out rows))
					return rows;
				rows = new List<JsonDic>();
				JsonDic doc = Json.Deserialize(File.ReadAllText(Path.Combine(RefDataDir, name + ".json"))) as JsonDic;
				List<object> content = doc.GetArray("table_content");
				List<object> columns = (List<object>)((List<object>)content[0])[1];
				for (int i = 1; i < content.Count; i++)
				{
					List<object> row = (List<object>)content[i];
					List<object> values = (List<object>)row[1];
					JsonDic d = new JsonDic();
					d["_key"] = row[0];
					for (int c = 0; c < columns.Count && c < values.Count; c++)
						d[(string)columns[c]] = values[c];
					rows.Add(d);
				}
				tables[name] = rows;
				return rows;
			}
		}

		public List<string> TableNames()
		{
			List<string> names = new List<string>();
			foreach (string f in Directory.GetFiles(RefDataDir, "*.json"))
				names.Add(Path.GetFileNameWithoutExtension(f));
			names.Sort();
			return names;
		}

		public class Account
		{
			public string account_id;
			public string account_type;
			public string ruid;
			public JsonDic user;
			public readonly Dictionary<int, Pc> pcs = new Dictionary<int, Pc>();
		}

		public class Pc
		{
			public JsonDic pc;
			public readonly List<object> items = new List<object>();
			public readonly List<object> equipslot = new List<object>();
			public readonly List<object> equip_items = new List<object>();
			public readonly List<object> skill_active = new List<object>();
			public readonly List<object> skill_selected = new List<object>();
		}
	}
}
