/*
 * Fetches a zipped asset bundle with a raw HTTP/1.1 socket request and unpacks it into the folder
 * the archive sits in, reporting progress through a shared DownloadFileResult. DoJob and
 * DoJob_PreDownload are the coroutine entry points. Each stores the result object in
 * download_result, hands DownloadFile or UncompressFile to Loom.RunAsync, and polls the
 * downloading or uncompressing flag every 0.1 s until the worker clears it. DownloadFile and
 * CopyStream write percent into download_result, so one of those coroutines must have set it
 * before they run. The static 30 KB buffer is shared by the download loop and the unzip copy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Text.RegularExpressions;
using System.IO;
using UnityEngine;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Core;

#pragma warning disable 0618
namespace TelteLor.Scene{

	/// <summary>
	/// Progress record shared between the downloader and the UI. percent runs from 0 to 100,
	/// cur_index and total_count fill the "(n / m)" status text, and result is the success flag the
	/// coroutines read after each step.
	/// </summary>
	public class DownloadFileResult {
		public int percent = 0;
		public string check_n_load_status;
		public int cur_index;
		public int total_count;
		public bool result = false;
	}
	
	public class AssetBundleDownloader : IDisposable {
		DownloadFileResult download_result;

		public void Dispose()
		{
		}

		/// <summary>
		/// Created at 30 × 1024 bytes by the first download or unzip that needs it, then kept for
		/// the life of the process.
		/// </summary>
		static byte[] buffer = null;

		/// <summary>
		/// Splitting the whole header block on spaces makes the second token the status code, but
		/// that token can run into the next line, so only its first three characters are parsed.
		/// For "HTTP/1.1 200\r\nContent-Length: 5" the token is "200\r\nContent-Length:", which is
		/// cut to "200" and gives OK. Anything that cannot be parsed becomes ServiceUnavailable.
		/// </summary>
		static HttpStatusCode GetStatusCode(string response)
		{
			string[] arr = response.Split(' ');
			if (arr.Length <= 1) {
				return HttpStatusCode.ServiceUnavailable;
			}
			string status_code = arr[1];
			if (!string.IsNullOrEmpty (status_code) && status_code.Length > 2) {
				status_code = status_code.Substring(0, 3);
				int val;
				if (int.TryParse(status_code, out val))
				{
					return (HttpStatusCode)val;
				}
			}
			return HttpStatusCode.ServiceUnavailable;
		}

		/// <summary>
		/// Busy flags cleared by the worker methods and polled by the DoJob coroutines; each must
		/// be set before the work is queued, or the wait loop exits at once.
		/// </summary>
		bool downloading = false;
		bool uncompressing = false;

		/// <summary>
		/// Sends a GET with Connection: close and reads the headers. On a 200 with a
		/// Content-Length, it streams that many bytes into target_path. It returns false on
		/// connect, header or body errors, and every exit clears downloading.
		/// </summary>
		public bool DownloadFile(string url, string target_path, DownloadFileResult dr)
		{
			dr.check_n_load_status = string.Format ("Downloading... ({0} / {1})", dr.cur_index, dr.total_count);
			downloading = true;
			bool result = false;

			Debug.Log ("start download file : " + url);
			
			Uri uri = new Uri(url);
			
			Socket socket = null;
			NetworkStream stream = null;
			FileStream fs = null;
			int contentLength = 0;

			// The port is always written into Host, so a URL on the default port still sends
			// "host:80".
			string header =  "GET " + uri.PathAndQuery + " HTTP/1.1\r\n" +
				"Host: " + uri.Host + ":" + uri.Port + "\r\n" +
				"User-Agent: undefined\r\n" +
					"Connection: close\r\n" +
					"\r\n";

			try
			{
				socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.IP);
				socket.Connect(uri.Host, uri.Port);
				stream = new NetworkStream(socket);
				byte[] requestBytes = System.Text.Encoding.Default.GetBytes(header);
				stream.Write(requestBytes, 0, requestBytes.Length);
				
				BinaryReader reader = new BinaryReader(stream, System.Text.Encoding.Default);
				
				string response = string.Empty;
				
				string line = string.Empty;
				// Each pass builds one header line by reading up to the CR and then dropping the
				// LF; the empty line that ends the headers stops the loop.
				do {
					line = string.Empty;
					char c;
					while ((c = reader.ReadChar()) != '\r') {
						line += c;
					}
					c = reader.ReadChar();
					response += line + "\r\n";
				} while (line.Length > 0);

				HttpStatusCode statusCode = GetStatusCode (response);
				if (statusCode == HttpStatusCode.OK)
				{
					// If Content-Length is missing, the match is empty, so int.Parse throws and
					// the catch fails the download before the target file is created.
					System.Text.RegularExpressions.Regex lenRegex = new System.Text.RegularExpressions.Regex("(?<=Content-Length:\\s)\\d+", RegexOptions.IgnoreCase);
					contentLength = int.Parse(lenRegex.Match(response).Value);

					fs = new FileStream (target_path, FileMode.Create);
					result = true;
				}
				else{
					Debug.LogError(statusCode.ToString());
				}
			}
			catch(Exception e)
			{
				Debug.LogError(e.ToString());
				result = false;
			}
			
			if (!result) {
				downloading = false;
				return false;
			}

			if (buffer == null) {
				buffer = new byte[30 * 1024]; 
			}
			int receiveSize = 0;
			// Polls instead of blocking. It reads when bytes are buffered, treats a readable
			// socket with nothing available as the peer closing early, and otherwise sleeps 50 ms.
			// With contentLength 61440, two 30720-byte reads end the loop at percent 100.
			while(receiveSize < contentLength)
			{
				bool iresult = false;
				bool requireSleep = false;
				try
				{
					if(stream.DataAvailable) {
						int len = stream.Read(buffer, 0, buffer.Length);
						receiveSize += len;
						fs.Write(buffer,0,len);
						download_result.percent = receiveSize * 100 / contentLength;
					}
					else if (socket.Poll(0, SelectMode.SelectRead) && socket.Available == 0) {
						throw new IOException("connection closed before all content was received");
					}
					else {
						requireSleep = true;
					}

					iresult = true;
				}
				catch(Exception e)
				{
					Debug.LogError(e.ToString());
					iresult = false;
				}
				if( iresult == false ) {
					result = false;
					break;
				}
				if( requireSleep ) {
					Thread.Sleep(50);
				}
			}
			// The file and socket are closed on both the success path and the failure path.
			fs.Flush ();
			fs.Close ();
			socket.Close ();

			Debug.Log ("download result : " + result);

			if (!result) {
				downloading = false;
				return false;
			}
			downloading = false;
			download_result.percent = 100;
			download_result.result = result;

			return result;
		}

		/// <summary>
		/// Joins each file entry's name to uncompress_dir and writes it there, refusing entries
		/// whose resolved path leaves that directory. After the first failure, later entries are
		/// not written. The archive is deleted whether or not extraction succeeded.
		/// </summary>
		public bool UncompressFile(string target_path_compressed, string uncompress_dir)
		{
			bool result = false;

			uncompressing = true;

			FileStream fs = null;
			ZipFile zipFile = null;

			if (buffer == null) {
				buffer = new byte[30 * 1024];
			}

			try {
				fs = File.OpenRead(target_path_compressed);
				result = true;
			}catch(Exception e)
			{
				Debug.LogError(e.ToString());
				result = false;
			}

			if (result) {
				try {
					zipFile = new ZipFile (fs);
				} catch (Exception e) {
					Debug.LogError(e.ToString());
					result = false;
				}
			}

			if (result) {
				foreach (ZipEntry zipEntry in zipFile) {
					if (!zipEntry.IsFile) {
						continue;           // Ignore directories
					}
					
					string entryFileName = zipEntry.Name;
					Stream zipStream = null; ;
					FileStream streamWriter = null;

					try{
						zipStream = zipFile.GetInputStream(zipEntry);
					}catch(Exception e)
					{
						Debug.LogError(e.ToString());
						result = false;
					}


					if( result ) 
					{
						
						string fullZipToPath = Path.Combine (uncompress_dir, entryFileName);


						try{
							if (!IsInsideDirectory(uncompress_dir, fullZipToPath)) {
								Debug.LogError("invalid zip entry path : " + entryFileName);
								result = false;
							} else {
								streamWriter = File.Create (fullZipToPath);
							}
						}catch(Exception e) {
							Debug.LogError(e.ToString());
							result = false;
						}


						if (result) {

							try{
								// The entry size only scales the percent shown; the copy itself
								// runs until the entry stream ends.
								CopyStream(zipStream, streamWriter, buffer, (int)zipEntry.Size);
							}
							catch(Exception e)
							{
								result = false;
								Debug.LogError(e.ToString());
							}
						}
					}
					if (zipStream != null) {
						zipStream.Dispose ();
						zipStream = null;
					}
					if( streamWriter != null ) {
						streamWriter.Dispose ();
						streamWriter = null;
					}
				}
			}

			if (fs != null) {
				fs.Dispose ();
				fs = null;
			}
			if (zipFile != null) {
				// IsStreamOwner makes Close also close the underlying file stream.
				zipFile.IsStreamOwner = true;
				zipFile.Close ();
				zipFile = null;
			}
			try{
				// Deletion is attempted even after a failed extraction, so DoJob finds no archive
				// next time and downloads it again.
				File.Delete(target_path_compressed);
			}catch(Exception e)
			{
				Debug.LogError(e.ToString());
			}
			uncompressing = false;
			
			return result;
		}

		/// <summary>
		/// Resolves both paths and checks that the entry path starts with the base directory plus a
		/// trailing separator. So "/data/ab2" does not pass for base "/data/ab", and entry "../x"
		/// under "/data/ab" resolves to "/data/x" and is rejected. An empty base means the current
		/// directory.
		/// </summary>
		private static bool IsInsideDirectory(string base_dir, string path)
		{
			string root = Path.GetFullPath(string.IsNullOrEmpty(base_dir) ? "." : base_dir);
			if (!root.EndsWith(Path.DirectorySeparatorChar.ToString())) {
				root += Path.DirectorySeparatorChar;
			}
			string full = Path.GetFullPath(path);
			return full.StartsWith(root, StringComparison.Ordinal);
		}

		/// <summary>
		/// Downloads to "&lt;target&gt;_d_&lt;version&gt;" and renames to
		/// "&lt;target&gt;_z_&lt;version&gt;" only after a successful download, so a partial
		/// pre-download stays under the _d_ name that DoJob does not look for. For target
		/// "cache/monster_3" and version 7, the files are "cache/monster_3_d_7" and then
		/// "cache/monster_3_z_7".
		/// </summary>
		public IEnumerator DoJob_PreDownload(string url, string target_path, int version, DownloadFileResult dr)
		{
			download_result = dr;
			download_result.result = false;
			download_result.percent = 0;
			
			string target_path_download = target_path + "_d_" + version;
			string target_path_compressed = target_path + "_z_" + version;
			
			downloading = true;
			Loom.RunAsync(delegate {
				DownloadFile(url, target_path_download, download_result);
			});
			
			while (downloading) {
				yield return new WaitForSeconds(0.1f);
			}
			
			if (!download_result.result) {
				yield break;
			}
			download_result.result = false;
			
			try{
				File.Move(target_path_download, target_path_compressed);
			}catch(Exception e)
			{
				Debug.LogError(e.ToString());
				dr.result = false;
			}
			
			download_result.result = true;
			
			
			yield break;
		}

		/// <summary>
		/// Reuses an existing "&lt;target&gt;_z_&lt;version&gt;" archive when present, otherwise
		/// downloads it, then unpacks it into the archive's directory. download_result.result ends
		/// as the unzip outcome, or stays false if the download failed.
		/// </summary>
		public IEnumerator DoJob(string url, string target_path, int version, DownloadFileResult dr, bool is_slow_unzip)
		{
			download_result = dr;
			download_result.result = false;
			download_result.percent = 0;

			string target_path_compressed = target_path + "_z_" + version;
			string uncompress_dir = Path.GetDirectoryName (target_path_compressed);

			if (!File.Exists (target_path_compressed)) {
				downloading = true;
				Loom.RunAsync(delegate {
					DownloadFile(url, target_path_compressed, download_result);
				});

				while (downloading) {
					yield return new WaitForSeconds(0.1f);
				}

				if (!download_result.result) {
					yield break;
				}
			} else {
				Debug.Log("use predownload : "+ target_path_compressed);
				download_result.percent = 100;
			}
			
			dr.check_n_load_status = string.Format ("Uncompressing... ({0} / {1})", download_result.cur_index, download_result.total_count);
			// Waiting one frame lets the "Uncompressing..." status reach the screen before the
			// unzip starts.
			yield return new WaitForEndOfFrame();
			
			uncompressing = true;
			Loom.RunAsync(delegate {
				download_result.result = UncompressFile(target_path_compressed, uncompress_dir);
			});

			while (uncompressing) {
				yield return new WaitForSeconds(0.1f);
			}
		}

		/// <summary>
		/// Copies until Read returns 0, updating download_result.percent against size when size is
		/// positive. For a 90000-byte entry and a 30720-byte buffer, the reads report 34, 68 and
		/// 100 (integer division). The final zero-length read flushes destination and sets 100.
		/// </summary>
		public void CopyStream(Stream source, Stream destination, byte[] buffer, int size)
		{
			if (source == null)
			{
				throw new ArgumentNullException("source");
			}
			
			if (destination == null)
			{
				throw new ArgumentNullException("destination");
			}
			
			if ( buffer == null )
			{
				throw new ArgumentNullException("buffer");
			}
			
			if ( buffer.Length < 128 )
			{
				throw new ArgumentException("Buffer is too small", "buffer");
			}
			
			bool copying = true;
			
			int copied_size = 0;
			
			while (copying)
			{
				int bytesRead = source.Read(buffer, 0, buffer.Length);
				copied_size += bytesRead;
				if (size > 0) {
					download_result.percent = 100 * copied_size / size;
				}
				if (bytesRead > 0)
				{
					destination.Write(buffer, 0, bytesRead);
				}
				else
				{
					destination.Flush();
					copying = false;
					download_result.percent = 100;
				}
			}
		}
	}
}
#pragma warning restore 0618
