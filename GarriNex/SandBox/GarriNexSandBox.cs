/*
 * Sends game requests to an HTTP server through one persistent Unity component and returns the
 * parsed JSON replies. PrepareSingleton, called directly or through instance, must run first: it
 * creates the component, picks the server and platform for mobile builds, loads reference data and
 * seeds battle randomness. The JsonDic overload of _SendReq allows one request at a time through
 * the sending_msg flag. It retries after transport failures and handles a few server result codes
 * by refreshing the session or sending the player back to login. The inner WebCallTextResult
 * overload does the transport: it builds the request, appends a SHA-1 hex digest after "###",
 * gzips, encrypts with a shared key, Base64-encodes and posts. It undoes those steps on the reply.
 * The public ...Req methods only start coroutines, so callers yield on the returned Coroutine
 * before reading their result dictionary.
 */
using UnityEngine;
using System;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using TelteLor;
using TelteLor.MiniJSON;
using GarriNex.Popup;

namespace GarriNex.SandBox
{
	// *******************************************************************
	// ********************* HttpRequest && WWW **************************
	// *******************************************************************
	public partial class GarriNexSandBox : MonoBehaviour
	{
		public enum SUMMON_REQ_TYPE { GUARDIAN_PIECE }

        public const int protocol_version = 103;
        public const string account_type_facebook = "facebook";
        public const string account_type_unity_editor = "unityeditor";
        public const string account_type_hsp = "hsp";

        /// <summary>
        /// GetImageUrlList returns this list as it is, and it stays null until some code assigns
        /// it, so callers must handle null.
        /// </summary>
        private List<object> _image_list;

        /// <summary>
        /// Created lazily by PrepareSingleton; every access through instance goes through that
        /// check first.
        /// </summary>
        private static GarriNexSandBox _instance = null;
        private GameUser _user = new GameUser();
        private Friends _friends_info = new Friends();
        private string _notice_url = string.Empty;
        private string _notice_for_inspection = string.Empty;
        /// <summary>
        /// Default host and port for editor and desktop runs; PrepareSingleton replaces it on
        /// Android and iOS.
        /// </summary>
        private string server_addr = "game-dev.example:10080";

        /// <summary>
        /// An empty value means there is no session. The JsonDic _SendReq refuses to send and
        /// reports "lost connection", and several server result codes clear this value to end the
        /// session.
        /// </summary>
        private string _account_id = string.Empty;
        private string _account_type = string.Empty;
        private string _hsp_uid = string.Empty;
        /// <summary>
        /// Sent with every request under the key "ruid".
        /// </summary>
        private string _ruid = string.Empty;
        /// <summary>
        /// Sent with every request under the key "platform"; PrepareSingleton switches it for
        /// Android and iOS builds.
        /// </summary>
        private string _platform = "inv";
        private string _magic_num = "ver_delusion_milestone2";

        /// <summary>
        /// Built from server_addr on every read, so a change through ServerAddr applies to the next
        /// request, not to one already in flight.
        /// </summary>
        public string BaseUri
        {
            get
            {
                return String.Format("http://{0}/GarriNex01/game", server_addr);
            }
        }

        /// <summary>
        /// No format check is done here; the value is pasted into BaseUri as host[:port].
        /// </summary>
        public string ServerAddr
        {
            get
            {
                return server_addr;
            }
            set
            {
                server_addr = value;
            }
        }


        /// <summary>
        /// Calls PrepareSingleton on every access, so the first access anywhere creates the
        /// component and runs all its start-up work.
        /// </summary>
        public static GarriNexSandBox instance
        {
            get
            { 
                PrepareSingleton();
                return _instance;
            }
        }

        /// <summary>
        /// Does its work only while _instance is null, so later calls return at once. AddComponent
        /// runs Awake immediately, which marks the object to survive scene loads. The mobile
        /// override must happen before any request is built, because BaseUri and the request fields
        /// read these fields on each send.
        /// </summary>
        public static void PrepareSingleton()
        { 
            if( _instance == null )
            {
                GameObject obj = new GameObject();
                obj.name = "GarriNexSandBox";
                _instance = obj.AddComponent<GarriNexSandBox>();
     
                if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    _instance.ServerAddr = "203.0.113.10:8541";
                    _instance._platform = "aos";
                }

                float tt = Time.realtimeSinceStartup;
				// Init runs before LoadFromFile; the logged figure is the elapsed real time in
				// seconds for both calls together.
				RefData.GetInstance().Init();
				RefData.GetInstance().LoadFromFile();
                Debug.Log("RefData LoadFromFile : " + (Time.realtimeSinceStartup - tt));
 
                tt = Time.realtimeSinceStartup;
                // Calling instance here does not recurse into creation, because _instance was
                // already assigned above. The seed is the low 32 bits of the tick count, made
                // non-negative by Math.Abs.
                instance.GetGameUserInfo().RandomSeed = Math.Abs((int)DateTime.Now.Ticks);
                Debug.Log("random seed : " + instance.GetGameUserInfo().RandomSeed);
                 
                // The random table must be installed before InitSeed, which seeds from it.
                BattleManager.SetRandomTable(DelusionRandomGenBattle100.Instance);
                BattleManager.InitSeed();
            }
        }
         

        /// <summary>
        /// DontDestroyOnLoad keeps this object, and so every coroutine it runs, alive across scene
        /// changes; destroying it would stop requests in flight.
        /// </summary>
        [Obfuscation( Exclude = true )]
		public void Awake()
		{
			DontDestroyOnLoad(gameObject);
		}

        [Obfuscation(Exclude = true)]
        public void Start()
		{
		}

        [Obfuscation(Exclude = true)]
        public void Update()
		{
		}

		/// <summary>
		/// Returns the SHA-1 of the text as lowercase hex: 20 hash bytes give 40 characters, and a
		/// byte 0x0A becomes "0a". The text is encoded with the system default encoding. That can
		/// differ from the UTF-8 used for the request body, so non-ASCII JSON may hash differently
		/// from the bytes that are sent.
		/// </summary>
		private string Digest(string plain_text)
		{
			byte[] plain_buffer = Encoding.Default.GetBytes(plain_text);
			StringBuilder stringBuilder = new StringBuilder();
			using (SHA1 sha = SHA1.Create())
			{
				byte[] hash_bytes = sha.ComputeHash(plain_buffer);
				foreach (byte b in hash_bytes)
				{
					stringBuilder.Append(Convert.ToInt32(b).ToString("x2"));
				}
			}

			return stringBuilder.ToString();
		}

		public GameUser GetGameUserInfo()
		{
			return _user;
		}

		public string GetAccountId()
		{
			return _account_id;
		}

        //notice raw string
		public string GetNoticeUrl()
		{
			return _notice_url;
		}

        public string GetNoticeForInspection()
        {
            return _notice_for_inspection;
        }



		public List<object> GetImageUrlList()
		{
			return _image_list;
		}
		



		/// <summary>
		/// Overload chosen by the third argument: a JsonDic goes through the serialising, retrying
		/// wrapper, and a WebCallTextResult goes straight to one raw HTTP exchange.
		/// </summary>
		private Coroutine SendReq(string message_id, JsonDic param, JsonDic result)
        {
			return StartCoroutine(_SendReq(message_id, param, result));
		}		

		private Coroutine SendReq(string message_id, JsonDic param, WebCallTextResult text_result)
		{
			return StartCoroutine(_SendReq(message_id, param, text_result));
		}

		/// <summary>
		/// Performs one HTTP exchange and reports it through text_result: success, data (the reply
		/// body) and raw_data. On failure it adds "result" and sometimes "http_call_error" to
		/// text_result.result_dic. It makes no retry of its own.
		/// </summary>
		private IEnumerator _SendReq(string message_id, JsonDic param, WebCallTextResult text_result)
		{
			float check_time = Time.realtimeSinceStartup;

			WWWForm req_data = new WWWForm();
			// Session fields are added to the caller's param itself. The JsonDic overload removes
			// these keys before each attempt, so a retried request can add them again.
			param.Add("account_id",		_account_id);
			param.Add("account_type",	_account_type);
			param.Add("message_id",		message_id);
			param.Add("ruid",			_ruid);
			param.Add("platform",		_platform);
		 
			param.Add("req_time",		string.Empty );

            // The digest covers exactly this JSON string, so the string hashed and the string sent
            // must stay identical.
            string plain_json_string = param.ConvertToString();
            string hashed_request	= Digest(plain_json_string); 
            if ( !HSPConfiguration.GetInstance().IsRealLaunchingZone() )
            {
                Debug.Log("req : " + plain_json_string );
            }

			// Wire layout before compression is json + "###" + digest, for example
			// {"message_id":"x",...}###3f2a... with 40 hex characters after the separator.
			byte[] data_bytes = Encoding.UTF8.GetBytes(plain_json_string + "###" + hashed_request);
			
			MemoryStream ms = new MemoryStream();
			// The final true leaves ms open after zipStream closes. Close must come before reading
			// ms, because it flushes the last compressed block and the gzip trailer.
			Ionic.Zlib.GZipStream zipStream = new Ionic.Zlib.GZipStream(ms, Ionic.Zlib.CompressionMode.Compress, true);
			zipStream.Write(data_bytes, 0, data_bytes.Length );
			zipStream.Close();

 			// The same shared key from GarriNexConst decrypts the reply below and in DecodeMT and
 			// ExtractString.
 			byte[] encrypted_request = EncryptUtil.Encrypt(ms.GetBuffer(), GarriNexConst.GetInstance()._data_encrypt_key);
			string encoded_request = Convert.ToBase64String(encrypted_request);
			// The whole encoded request travels as the single form field "r".
			req_data.AddField("r", encoded_request);

            float start_time = Time.realtimeSinceStartup;
            
            // Starts from the form's own headers so its Content-Type is kept, then adds an empty
            // User-Agent.
            Hashtable headers = req_data.headers;
            headers.Add("User-Agent", string.Empty );

            // Polls once per frame with no time limit; the loop ends only when WWW reports done,
            // whether it succeeded or failed.
            using (WWW www = new WWW(BaseUri, req_data.data, headers))
            {
                while (!www.isDone)
                {
                    yield return new WaitForEndOfFrame();

                    float wait_time = Time.realtimeSinceStartup - start_time;
                    // After 3 seconds of waiting, the networking popup is shown. The visibility
                    // check keeps later frames from calling Show again.
                    if( wait_time > 3f )
                    {
                        if( UI_Popup_Networking.instance != null && UI_Popup_Networking.instance.IsVisible() == false )
                        {
                            UI_Popup_Networking.instance.Show();
                        }
                    }
                }

                // Hidden on both outcomes, before the error check, so the popup never outlives the
                // request.
                if (UI_Popup_Networking.instance != null && UI_Popup_Networking.instance.IsVisible() == true)
                {
                    UI_Popup_Networking.instance.Hide();
                }

                if (www.error != null)
				{
					// The error keys go straight into the caller's result dictionary, which the
					// JsonDic overload cleared just before this attempt.
					text_result.result_dic.Add("result", "HttpCallFail");
					text_result.result_dic.Add("http_call_error", www.error );
					text_result.success = false;
                    if ( !HSPConfiguration.GetInstance().IsRealLaunchingZone() )
                    {
                        Debug.LogError("send req [" + message_id + "]- error : " + www.error);
                        Debug.LogError("error text : " + www.text);
                    }
                    yield break;
				}
				else
				{
					// Size of the encoded reply before decoding, used only in the debug log line
					// below.
					int source_size = www.bytes.Length;

					byte[] bytes_from_www = www.bytes;

					string decompressed_response;
					try
					{
						// Reverses the request pipeline: bytes to UTF-8 text, Base64 decode,
						// decrypt, gunzip, UTF-8 text. An exception at any stage turns into an
						// HttpCallFail result instead of a crash.
						byte[] decoded_response = Convert.FromBase64String(Encoding.UTF8.GetString(bytes_from_www));
						byte[] decrypted_response = EncryptUtil.Decrypt(decoded_response, GarriNexConst.GetInstance()._data_encrypt_key);
						decompressed_response = Encoding.UTF8.GetString(Ionic.Zlib.GZipStream.UncompressBuffer(decrypted_response));
					}
					catch (Exception e)
					{
						text_result.result_dic.Add("result", "HttpCallFail");
						text_result.success = false;
						Debug.LogError("send req [" + message_id + "]- invalid response : " + e.Message);
						yield break;
					}
					int decompressed_size = decompressed_response.Length;

					// Splits body from digest at "###". A count other than two is only logged.
					// r[0] is still used: with no separator it is the whole string, and with extra
					// separators it is the text before the first one.
					string[] r = Regex.Split(decompressed_response, "###");
					if (r.Length != 2)
					{
						// 이곳으로 여기 오면 안된다.
						Debug.LogError("invalid decompressed response!");
					}


					// data holds only the JSON body, while raw_data keeps the full decompressed
					// text including the separator and digest.
					text_result.data       = r[0];
					text_result.raw_data   = decompressed_response;
					text_result.success    = true;

					// Measured from check_time, so the duration includes request encoding and
					// reply decoding as well as network time.
					float time_duration = Time.realtimeSinceStartup - check_time;

					if ( !HSPConfiguration.GetInstance().IsRealLaunchingZone() )
					{
					    string temp_string = text_result.data;
                        // Caps the logged body at 1024 characters so large replies don't flood the
                        // log.
                        if( temp_string.Length > 1024 )
                        {
                            temp_string = temp_string.Substring(0,1024);
                        }

						string debug_msg = "send req [" + time_duration.ToString("F2") + "]["+ message_id + "]" + " size["+source_size.ToString("N0")+" -> "+decompressed_size.ToString("N0")+"] - " + temp_string;

						// Slow calls go to the warning channel: 0.25 s logs "send req
						// [0.25][msg]..." as a warning, while 0.05 s logs as plain info.
						if( time_duration >= 0.1f )
						{
							Debug.LogWarning(debug_msg);
						}
						else
						{
							Debug.Log(debug_msg);
						}
					}
				}
			}
		}

		/// <summary>
		/// Decodes a reply with the same steps as _SendReq and stores the split parts in
		/// dc.response and the full text in dc.raw_data. Sources of 1024 bytes or more are decoded
		/// on a worker thread while the coroutine polls every 0.1 s. Smaller ones decode at once on
		/// the calling thread, finishing without yielding.
		/// </summary>
		private IEnumerator DecodeMT( DecodeContext dc )
		{
			if (dc.source.Length >= 1024)
			{
				// Captured by the lambda; the worker sets it false after filling dc, and the loop
				// below watches it to know dc is ready.
				bool copying = true;

				Loom.RunAsync(() =>
					{
						byte[] decoded_response = Convert.FromBase64String(Encoding.UTF8.GetString(dc.source));
						byte[] decrypted_response = EncryptUtil.Decrypt(decoded_response, GarriNexConst.GetInstance()._data_encrypt_key);
						string decompressed_response = Encoding.UTF8.GetString(Ionic.Zlib.GZipStream.UncompressBuffer(decrypted_response));

						dc.response = Regex.Split(decompressed_response, "###");
						dc.raw_data = decompressed_response;

						copying = false;
					});

				while (copying)
				{
					yield return new WaitForSeconds(0.1f);
				}
			}
			else
			{
				byte[] decoded_response = Convert.FromBase64String(Encoding.UTF8.GetString(dc.source));
				byte[] decrypted_response = EncryptUtil.Decrypt(decoded_response, GarriNexConst.GetInstance()._data_encrypt_key);
				string decompressed_response = Encoding.UTF8.GetString(Ionic.Zlib.GZipStream.UncompressBuffer(decrypted_response));

				dc.response = Regex.Split(decompressed_response, "###");
				dc.raw_data = decompressed_response;
			}
		}

		/// <summary>
		/// Runs a Base64 string through the reply pipeline and returns only the body before the
		/// first "###". A wrong part count is logged but does not stop the return.
		/// </summary>
		private string ExtractString(string test_str)
		{
			// Encoding to UTF-8 and decoding back yields the same text, so Base64 decoding
			// effectively starts from test_str.
			byte[] source_bytes = Encoding.UTF8.GetBytes(test_str);
			byte[] decoded_response = Convert.FromBase64String(Encoding.UTF8.GetString(source_bytes));
			byte[] decrypted_response = EncryptUtil.Decrypt(decoded_response, GarriNexConst.GetInstance()._data_encrypt_key);
			string decompressed_response = Encoding.UTF8.GetString(Ionic.Zlib.GZipStream.UncompressBuffer(decrypted_response));

			string[] r = Regex.Split(decompressed_response, "###");
			if (r.Length != 2)
			{
				Debug.LogError("invalid decompressed response!");
			}
		
            // Extract Only Message Body
			return r[0];
		}

		/// <summary>
		/// Sends one message and fills result with the server's JSON. It returns only when the
		/// server replied, or the session ended and the player was sent to login. Transport
		/// failures are retried after an error popup, with no limit. Callers must treat any
		/// "result" other than the ones handled here as the server's answer.
		/// </summary>
		private IEnumerator _SendReq(string message_id, JsonDic param, JsonDic result)
		{
			// With no session, the request is refused at once. An existing "result" key is removed
			// first, so the Add below cannot collide.
			if( string.IsNullOrEmpty(_account_id) == true )
			{
                if( result.ContainsKey("result"))
                {
                    result.Remove("result");
                }

                result.Add("result", "lost connection" );

				yield break;
			}

			// Waits in 0.1 s steps while another request is in flight, giving one request at a
			// time. The session is checked on each step, so a logout during the wait ends it.
			while (sending_msg)
			{
				if( string.IsNullOrEmpty(_account_id) == true )
				{
                    if (result.ContainsKey("result"))
                    {
                        result.Remove("result");
                    }
                    result.Add("result", "lost connection");
					yield break;
				}

				yield return new WaitForSeconds(0.1f);
			}

			// Reset in finally, so a break or exception inside the loop cannot leave later
			// requests waiting forever.
			sending_msg = true;
			try
			{
				// One result object is reused for every attempt. Its result_dic points at the
				// caller's dictionary, so failure fields land there directly.
				WebCallTextResult text_result = new WebCallTextResult();

				while (true)
				{
					// Removes the session fields the inner overload added last time, so a retry
					// can add them again with current values.
					param.Remove("account_id");
					param.Remove("account_type");
					param.Remove("message_id");
					param.Remove("ruid");
					param.Remove("platform");
					param.Remove("req_time");

					result.Clear();

					text_result.result_dic = result;
					text_result.success = false;
					// Yielding the nested coroutine waits for the whole HTTP exchange before the
					// outcome is examined.
					yield return StartCoroutine(_SendReq(message_id, param, text_result));

					if (text_result.success == true)
					{
						// The decoded body is parsed and copied into the caller's dictionary, so
						// the caller's reference stays the same object.
						JsonDic result_from_web = Json.Deserialize( text_result.data ) as JsonDic;
						result.CopyFrom(result_from_web);
						result_from_web = null;
					}
					else
					{
						// After the error popup, continue resends the same message. This repeats
						// for as long as transport keeps failing.
						yield return StartCoroutine(UI_Popup.Spawn_NetworkError("EHRC01", true)); 
						continue;
					}


					// Terminate.
					string result_str = result.GetString("result");
                    // Clearing the account first makes any queued or later request fail fast with
                    // "lost connection" while the popup shows. custom_msg comes from the same
                    // reply.
                    if ("EHR07" == result_str)
					{
                        _account_id = string.Empty;
                        Debug.LogError("server under inspection!");
                        string custom_msg = result.GetString("custom_msg");
                        yield return StartCoroutine( UI_Popup.Spawn_ServerUnderInspection(custom_msg) );
                        AppControl.instance.ExitToLogin(SceneChangeHint.MoveToStartup_Logout);
                        break;
                    }
                    else if ("EHR04" == result_str)
                    {
                        JsonDic result_login = new JsonDic();
				        yield return StartCoroutine(_RetryGetRuid(_account_id, _account_type, result_login));
				        if (result_login.GetString("result") != "ok")
                        {
                            result.Clear();
                            result.Add("result", "retry to get ruid has failed");
                            _account_id = string.Empty;
                            yield return StartCoroutine(UI_Popup.Spawn_NetworkError_Must_Exit("SERR_SESSION_REFRESH_RUID_FAIL","EHR04-R"));
                            AppControl.instance.ExitToLogin(SceneChangeHint.MoveToStartup_Logout);
                            break;
                        }

                        // retry with previous parameters.
                        continue;
                    }
                    else if ("EHR09" == result_str)
                    {
                        _account_id = string.Empty;
                        yield return StartCoroutine(UI_Popup.Spawn_NetworkError_Must_Exit("SERR_SESSION_REFRESH_RUID_FAIL", "EHR09"));
                        AppControl.instance.ExitToLogin(SceneChangeHint.MoveToStartup_Logout);
                        break;
                    }
                    else if ("EHR10" == result_str) // duplicated login
                    {
                        // some one logined already and has got ruid.
                        _account_id = string.Empty;
                        yield return StartCoroutine(UI_Popup.Spawn_NetworkError_Must_Exit("SERR_SESSION_DUPLICATED", "EHR10"));

                        // logout from hsp sdk
                        yield return HSPControl.instance.Logout();

                        AppControl.instance.ExitToLogin(SceneChangeHint.MoveToStartup_Logout);
                        break;
                    }
                    else
					{
						break;
					}
				}
			}
			finally
			{
				sending_msg = false;
			}
		}

		/// <summary>
		/// Shared by every call to the JsonDic _SendReq; true while one request owns the
		/// connection.
		/// </summary>
		private bool sending_msg = false;

		public SetProgressHandle login_progress_handle = null;
		
		private string login_result;
		private string login_result_param;
		private string hsp_login_type = string.Empty;
		private string hsp_login_id_member_no = string.Empty;

		/// <summary>
		/// This method and each wrapper below start the matching coroutine on this component and
		/// return its Coroutine. A caller yields on it, then reads the result dictionary it passed
		/// in.
		/// </summary>
		public Coroutine LoadAllUserAccountReq(string account_type, JsonDic result)
		{
			return StartCoroutine(_LoadAllUserAccountReq(account_type, result));
		}

		public Coroutine LoginReq( string account_id, string account_type, string hsp_uid, int is_activated, JsonDic result)
		{
			return StartCoroutine(_LoginReq(account_id, account_type, hsp_uid, is_activated, result));
		}

		public Coroutine WithdrawUserReq(JsonDic result)
		{
			return StartCoroutine(_WithdrawUserReq(result));
		}

		public Coroutine RegisterPnsTokenReq(string pns_token, string platform, JsonDic result)
		{
			return StartCoroutine(_RegisterPnsTokenReq(pns_token, platform, result));
		}

        public Coroutine SaveSnsInfoReq(string sns_type, string sns_uid, JsonDic result)
		{
			return StartCoroutine(_SaveSnsInfoReq(sns_type, sns_uid, result));
		}

		public Coroutine LoadUserReq(JsonDic result)
		{
			return StartCoroutine(_LoadUserReq(result));
		}

		public Coroutine LoadUserTimeServiceReq(JsonDic result)
		{
			return StartCoroutine(_LoadUserTimeServiceReq(result));
		}

		public Coroutine EnterLobbyReq(JsonDic result)
		{
			return StartCoroutine(_EnterLobbyReq(result));
		}

		public Coroutine EnterChatReq(JsonDic result)
		{
			// The returned coroutine is _EnterChatServerReq; the public name does not match it.
			return StartCoroutine(_EnterChatServerReq(result));
		}

        public Coroutine CreatePcReq(string char_name, byte class_to_create, JsonDic result)
		{
			return StartCoroutine(_CreatePcReq(char_name, class_to_create, result));
		}

		public Coroutine RenamePcReq( string char_name, long item_uid, JsonDic result)
		{
			return StartCoroutine(_RenamePcReq(char_name, item_uid, result));
		}

		public Coroutine LoadRefDataReq(JsonDic result, SetProgressHandle progress_text, bool is_slim_data, bool is_dic_data)
		{
			return StartCoroutine(_LoadRefDataReq(result, progress_text, is_slim_data, is_dic_data));
		}

		public Coroutine SaveUserReq(JsonDic result)
		{
			return StartCoroutine(_SaveUserReq(result));
		}

		public Coroutine ChargeEnergyReq(JsonDic result)
		{
			return StartCoroutine(_ChargeEnergyReq(result));
		}

        public Coroutine ChargeRpReq(JsonDic result)
        {
            return StartCoroutine(_ChargeRpReq(result));
        }

		public Coroutine LoadPcInventoryReq(JsonDic result)
		{
			return StartCoroutine(_LoadPcInventoryReq(result));
		}

		public Coroutine BreakItemReq(int storage_type, long item_uid, JsonDic result )
		{
			return StartCoroutine(_BreakItemReq(storage_type, item_uid, result));
		}

		public Coroutine LoadPcEquipSlotReq(JsonDic result)
		{
			return StartCoroutine(_LoadPcEquipSlotReq(result));
		}


		public Coroutine EquipItemReq( long item_uid, JsonDic result)
		{
			return StartCoroutine(_EquipItemReq(item_uid, result));
		}

        public Coroutine UnequipItemReq(short slot_id, JsonDic result)
        {
			return StartCoroutine(_UnequipItemReq(slot_id, result));
		}

		public Coroutine LoadUserStorageReq(JsonDic result)
		{
			return StartCoroutine(_LoadUserStorageReq(result));
		}

		public Coroutine StoreItemReq(long item_uid, JsonDic result)
		{
			return StartCoroutine(_StoreItemReq(item_uid, result));
		}

		public Coroutine WithdrawItemReq(long item_uid, JsonDic result)
		{
			return StartCoroutine(_WithdrawItemReq(item_uid, result));
		}

        public Coroutine LoadPcSkillSelectedReq(JsonDic result)
        {
            return StartCoroutine(_LoadPcSkillSelectedReq(result));
        }

        public Coroutine SavePcSkillSelectedReq(int slot_set_id, List<long> skill_id_list, JsonDic result)
        {
            return StartCoroutine(_SavePcSkillSelectedReq(slot_set_id, skill_id_list, result));
        }

        public Coroutine LoadPcSkillActiveReq(JsonDic result)
		{
			return StartCoroutine(_LoadPcSkillActiveReq(result));
		}

		public Coroutine PcSkillActiveLearnReq(int skill_id_to_learn, JsonDic result)
		{
			return StartCoroutine(_PcSkillActiveLearnReq(skill_id_to_learn, result));
		}

        /// <summary>
        /// Separate from PcSkillActiveLearnReq and adds a target level; no flag here chooses
        /// between the two.
        /// </summary>
        public Coroutine PcSkillActiveLearnV1Req(int skill_id_to_learn, int level_to_learn, JsonDic result)
        {
            return StartCoroutine(_PcSkillActiveLearnV1Req(skill_id_to_learn, level_to_learn, result));
        }


        public Coroutine PcSkillActiveResetReq(JsonDic result)
		{
			return StartCoroutine(_PcSkillActiveResetReq(result));
		}

		public Coroutine PcSkillActiveSelectReq(int skill_id_to_select, byte selected, JsonDic result)
		{
			return StartCoroutine(_PcSkillActiveSelectReq(skill_id_to_select, selected, result));
		}

		/// <summary>
		/// The delivery arguments are passed through unchanged; PurchaseCashV2 below takes the same
		/// arguments in the same order.
		/// </summary>
		public Coroutine PurchaseCash(JsonDic result, string delivery_tx_id, string delivery_sequences, string delivery_receipt )
		{
			return StartCoroutine(_PurchaseCash(result, delivery_tx_id, delivery_sequences, delivery_receipt));
		}

        public Coroutine PurchaseCashV2(JsonDic result, string delivery_tx_id, string delivery_sequences, string delivery_receipt)
        {
            return StartCoroutine(_PurchaseCashV2(result, delivery_tx_id, delivery_sequences, delivery_receipt));
        }

        public Coroutine LoadPcPrivateShopReq(JsonDic result)
        {
            return StartCoroutine(_LoadPcPrivateShopReq(result));
        }
        public Coroutine LoadPcPrivateShopBuybackReq(JsonDic result)
        {
            return StartCoroutine(_LoadPcPrivateShopBuybackReq(result));
        }
        public Coroutine RenewPrivateShopItemReq(JsonDic result)
        {
            return StartCoroutine(_RenewPrivateShopItemReq(result));
        }

		public Coroutine BuyRefShopItemReq(JsonDic result, int product_ref_id)
		{
			return StartCoroutine(_BuyRefShopItemReq(result, product_ref_id));
		}

        /// <summary>
        /// Takes product_ref_id before result, the reverse of BuyRefShopItemReq, so the argument
        /// order must be checked when switching between them.
        /// </summary>
        public Coroutine BuyRefShopItemV2Req(int product_ref_id, JsonDic result)
        {
            return StartCoroutine(_BuyRefShopItemV2Req(product_ref_id, result));
        }

        public Coroutine ReloadUserShopBoughtInfoReq(JsonDic result)
        {
            return StartCoroutine(_ReloadUserShopBoughtInfoReq(result));
        }

        public Coroutine BuyContentsShopItemReq(JsonDic result, int product_ref_id)
		{
			return StartCoroutine(_BuyContentsShopItemReq(result, product_ref_id));
		}

		public Coroutine BuyPrivateShopItemReq(JsonDic result, long item_uid, int buy_mode )
		{
			return StartCoroutine(_BuyPrivateShopItemReq(result, item_uid, buy_mode));
		}

		public Coroutine SellPrivateShopItemReq(JsonDic result, long item_uid, int count)
		{
			return StartCoroutine(_SellPrivateShopItemReq(result, item_uid, count));
		}

        /// <summary>
        /// Same arguments as SellPrivateShopItemReq in the same order; the caller chooses which
        /// variant to use.
        /// </summary>
        public Coroutine SellPrivateShopItemV1Req(JsonDic result, long item_uid, int count)
        {
            return StartCoroutine(_SellPrivateShopItemV1Req(result, item_uid, count));
        }

		public Coroutine LoadPcCraftReq(JsonDic result)
		{
			return StartCoroutine(_LoadPcCraftReq(result));
		}

		public Coroutine ProduceItemReq(byte slot_id, int craft_ref_id, long requirement_item_uid, int requirement_item_count, JsonDic result)
		{
			return StartCoroutine(_ProduceItemReq(slot_id, craft_ref_id, requirement_item_uid, requirement_item_count, result));
		}

		public Coroutine ProduceItemCompleteReq(byte slot_id, byte finish_now, JsonDic result)
		{
			return StartCoroutine(_ProduceItemCompleteReq(slot_id, finish_now, result));
		}

		public Coroutine ProduceItemExtendSlotReq(JsonDic result)
		{
			return StartCoroutine(_ProduceItemExtendSlotReq(result));
		}

		public Coroutine UsePotionReq(long item_uid, JsonDic result)
		{
			return StartCoroutine(_UsePotionReq(item_uid, result));
		}

        public Coroutine UsePotionV1Req(long item_uid, JsonDic result)
        {
            return StartCoroutine(_UsePotionV1Req(item_uid, result));
        }

        public Coroutine UseExpItemReq(long item_uid, JsonDic result)
		{
			return StartCoroutine(_UseExpItemReq(item_uid, result));
		}

        public Coroutine UseResettingSkillItemReq(long item_uid, JsonDic result)
		{
			return StartCoroutine(_UseResettingSkillItemReq(item_uid, result));
		}

        public Coroutine UseTimeServiceItemReq(long item_uid, JsonDic result)
		{
			return StartCoroutine(_UseTimeServiceItemReq(item_uid, result));
		}

		public Coroutine LoadUserAchievementReq(JsonDic result)
		{
			return StartCoroutine(_LoadUserAchievementReq(result));
		}

		public Coroutine RewardUserAchievementReq(int achievement_ref_id, JsonDic result)
		{
			return StartCoroutine(_RewardUserAchievementReq(achievement_ref_id, result));
		}

		public Coroutine LoadUserQuestReq(JsonDic result)
		{
			return StartCoroutine(_LoadUserQuestReq(result));
		}

		public Coroutine UserQuestReadyReq(int quest_ref_id, JsonDic result)
		{
			return StartCoroutine(_UserQuestReadyReq(quest_ref_id, result));
		}

		public Coroutine UserQuestStartReq(int quest_ref_id, JsonDic result)
		{
			return StartCoroutine(_UserQuestStartReq(quest_ref_id, result));
		}

		public Coroutine UserQuestCompleteSubReq(int quest_ref_id, int sequence, JsonDic result)
		{
			return StartCoroutine(_UserQuestCompleteSubReq(quest_ref_id, sequence, result));
		}

		public Coroutine UserQuestCompleteMainReq(int quest_ref_id, int reward_slot_id, JsonDic result)
		{
			return StartCoroutine(_UserQuestCompleteMainReq(quest_ref_id, reward_slot_id, result));
		}

		/// <summary>
		/// Patch flags pick the variant. With both "renewal_drop" and "open_chest_without_key", V2
		/// runs and item_uid_key is ignored. With only "renewal_drop", V1 runs with both ids.
		/// Otherwise the original request runs.
		/// </summary>
		public Coroutine OpenChestReq(long item_uid_chest, long item_uid_key, JsonDic result)
		{
            if (VersionConfig.IsPatchApplied("renewal_drop"))
            {
                if (VersionConfig.IsPatchApplied("open_chest_without_key"))
                {
                    return StartCoroutine( _OpenChestV2Req(item_uid_chest, result) );
                }

                return StartCoroutine(_OpenChestV1Req(item_uid_chest, item_uid_key, result));
            }
			
			return StartCoroutine(_OpenChestReq(item_uid_chest, item_uid_key, result));
		}

		public Coroutine LoadEventDailyLoginReq(JsonDic result)
		{
			return StartCoroutine(_LoadEventDailyLoginReq(result));
		}

        /// <summary>
        /// Unlike OpenChestReq, the daily-login variants are separate entry points; the caller
        /// picks V1 or V2 itself.
        /// </summary>
        public Coroutine LoadEventDailyLoginV1Req(JsonDic result)
        {
            return StartCoroutine(_LoadEventDailyLoginV1Req(result));
        }

        public Coroutine LoadEventDailyLoginV2Req(JsonDic result)
        {
            return StartCoroutine(_LoadEventDailyLoginV2Req(result));
        }

		public Coroutine LoadUserEventShopReq(JsonDic result)
		{
			return StartCoroutine(_LoadUserEventShopReq(result));
		}

		/// <summary>
		/// force_load is forwarded unchanged to the coroutine, which decides how it is used.
		/// </summary>
		public Coroutine LoadUserPostboxReq(bool force_load, JsonDic result)
		{
			return StartCoroutine(_LoadUserPostboxReq(force_load, result));
		}

		public Coroutine ConfirmUserMessageReq(long message_uid, JsonDic result)
		{
			return StartCoroutine(_ConfirmUserMessageReq(message_uid, result));
		}

		/// <summary>
		/// V1 takes the same arguments as ConfirmUserMessageReq; which endpoint runs depends only
		/// on the method called.
		/// </summary>
		public Coroutine ConfirmUserMessageV1Req(long message_uid, JsonDic result)
		{
			return StartCoroutine(_ConfirmUserMessageV1Req(message_uid, result));
		}

		public Coroutine ExtendSlotOfUserStorageReq(JsonDic result)
		{
			return StartCoroutine(_ExtendSlotOfUserStorageReq(result));
		}

		public Coroutine ExtendSlotOfPcInventoryReq(JsonDic result)
		{
			return StartCoroutine(_ExtendSlotOfPcInventoryReq(result));
		}

		public Coroutine ExtendSlotOfUserGuardianReq(JsonDic result)
		{
			return StartCoroutine(_ExtendSlotOfUserGuardianReq(result));
		}
	}
	// *******************************************************************
	// ********************* HttpRequest && WWW **************************
	// *******************************************************************

} // end of namespace :: GarriNex.SandBox
