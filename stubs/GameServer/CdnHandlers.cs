// The game server's plain stand-in: the CDN's reference data that RefData.LoadFromCDN reads at sign-in,
// /cdn/ref_data/<server_ref_data_version>/ref_revision and .../ref_datas, from the shipped tables.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using TelteLor;
using TelteLor.MiniJSON;

namespace GameServer
{
	public partial class GameServerStandIn
	{
		public readonly List<string> CdnRequests = new List<string>();

		// False for a path outside /cdn/. A test's AnswerNext("ref_revision", reply) replaces the next ref_revision's json.
		bool AnswerCdn(HttpListenerContext ctx)
		{
			string path = ctx.Request.Url.AbsolutePath;
			if (!path.StartsWith("/cdn/"))
				return false;
			lock (CdnRequests)
				CdnRequests.Add(path);
			// The answer load_ref_data_req gives a client without tables: the header the client would keep.
			JsonDic header = LoadRefData(null, Row("current_revision", -1));
			byte[] bytes;
			if (path == "/cdn/ref_data/" + RefRevision + "/ref_revision")
			{
				JsonDic revision = Row("total", header["total"]);
				lock (forced)
				{
					Queue<JsonDic> q;
					if (forced.TryGetValue("ref_revision", out q) && q.Count > 0)
						revision = q.Dequeue();
				}
				bytes = Encode(revision.ConvertToString());
			}
			else if (path == "/cdn/ref_data/" + RefRevision + "/ref_datas")
			{
				// A zip (AssetBundleDownloader unzips it into the client's data root) of the cache files.
				using (MemoryStream ms = new MemoryStream())
				{
					using (ZipOutputStream zip = new ZipOutputStream(ms))
					{
						AddCacheFile(zip, "ref_data_header", header.ConvertToString());
						foreach (string name in header.GetDic("tables").Keys)
							AddCacheFile(zip, name, File.ReadAllText(Path.Combine(RefDataDir, name + ".json")));
					}
					bytes = ms.ToArray();
				}
			}
			else
			{
				ctx.Response.StatusCode = 404;
				return true;
			}
			ctx.Response.ContentLength64 = bytes.Length;
			ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
			return true;
		}

		// A file as RefData.WriteText keeps it: text###SHA-1, gzip (the stream's whole buffer), encrypted, base64,
		// under the hash of its name.
		static void AddCacheFile(ZipOutputStream zip, string name, string text)
		{
			byte[] data = Encoding.UTF8.GetBytes(text + "###" + Sha1Hex(text));
			using (MemoryStream output = new MemoryStream())
			{
				using (Ionic.Zlib.GZipStream gz = new Ionic.Zlib.GZipStream(output, Ionic.Zlib.CompressionMode.Compress, true))
					gz.Write(data, 0, data.Length);
				byte[] file = Encoding.UTF8.GetBytes(Convert.ToBase64String(EncryptUtil.Encrypt(output.GetBuffer(), Key)));
				zip.PutNextEntry(new ZipEntry(EncryptUtil.ComputeHash(name)));
				zip.Write(file, 0, file.Length);
			}
		}
	}
}
