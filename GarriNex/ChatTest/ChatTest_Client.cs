/*
 * Runs one scripted chat bot as a Unity component. It logs in to a game web server over
 * compressed, encrypted HTTP, loads the user, asks for a chat server, opens a socket to it,
 * authenticates, sends a chat line and then keeps moving between game channels. The _Test
 * coroutine drives the whole path and goes back to login after any failure. HTTP calls go through
 * a pair of _SendReq coroutines that let only one request run at a time. The socket side reports
 * back through three shared objects: ChatData (identity plus a queue of raw messages),
 * ConnectionStatus (flags whose setters reset each other) and ChangeServerStatus (the server to
 * move to). The coroutines poll these objects every 0.1 seconds rather than taking callbacks.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System;
using System.Linq;
using System.IO;
using Ionic.Zlib;
using TelteLor;
using TelteLor.MiniJSON;
using TelteLor.Net;
using GarriNex.SandBox;

namespace GarriNex.ChatTest
{

    /// <summary>
    /// Each instance is one bot with its own socket and status objects, so several can run side by
    /// side; the static Spawn creates and sets them up.
    /// </summary>
    public class ChatTest_Client : MonoBehaviour
    {
        /// <summary>
        /// Sent as protocol_ver in the login request.
        /// </summary>
        public const int protocol_version = 103;

        /// <summary>
        /// Sent with every HTTP request as account_type; _LoginReq overwrites it with the value it
        /// is given.
        /// </summary>
        private string _account_type = "chat_bot";
        private string _platform = "unity_editor";

        /// <summary>
        /// Human-readable progress text, rewritten at each step of _Test, _ChangeChannel and
        /// ProcessMessage; nothing here reads it back.
        /// </summary>
        public string status;
        public int index;

        /// <summary>
        /// Host and port used by BaseUri. Spawn replaces it, and a login reply carrying an "sr"
        /// field redirects it.
        /// </summary>
        private string server_addr = "203.0.113.10:8541";

        private string _account_id;
        /// <summary>
        /// Empty while logging in, then taken from the login reply and sent with every later
        /// request.
        /// </summary>
        private string _ruid;
        private string _hsp_uid;
        private string _notice_url = string.Empty;

        /// <summary>
        /// Filled from the login reply's "event_image_list" and only logged.
        /// </summary>
        private List<object> _image_list;
        private string _magic_num = "ver_delusion_milestone2";

        /// <summary>
        /// Receives login, user and chat data; _Test and _ChangeChannel read and overwrite its chat
        /// server ip, port and token.
        /// </summary>
        private GameUser _user = new GameUser();

        /// <summary>
        /// Kept so OnDestroy can tell whether the loop was started.
        /// </summary>
        private Coroutine co_test = null;

        /// <summary>
        /// These three objects are handed to every ChatSocket this bot creates and reused across
        /// sockets, which is why they are cleared before each connection.
        /// </summary>
        private ChatData chat_data = new ChatData();
        private ChatSocket socket = null;
        private ConnectionStatus conn_status = new ConnectionStatus();
        private ChangeServerStatus change_status = new ChangeServerStatus();
        /// <summary>
        /// True while a JsonDic _SendReq is in flight. Later calls wait on it, so a bot has at most
        /// one HTTP request outstanding.
        /// </summary>
        private bool sending_msg = false;

        static Dictionary<string, int> agv = new Dictionary<string, int>();

        // Use this for initialization
        void Start()
        {
            // Unity runs Start after Spawn has returned, so _account_id is already set when
            // LoginReq reads it.
            co_test = StartCoroutine("_Test");
        }

        // Update is called once per frame
        void Update()
        {
        }

        /// <summary>
        /// Stops the bot loop and closes any open chat socket when the component goes away.
        /// </summary>
        void OnDestroy()
        {
            if (co_test != null)
            {
                StopCoroutine("_Test");
            }
            if (socket != null)
            {
                socket.Shutdown();
                socket = null;
            }
        }

        /// <summary>
        /// False when no socket exists yet, for example between a failed attempt and the next
        /// login.
        /// </summary>
        public bool IsConnected()
        {
            if (socket == null)
            {
                return false;
            }
            return socket.IsConnected();
        }



        /// <summary>
        /// Endless bot loop: login, load user, enter chat, connect, certify, then chat and change
        /// channels. Any failed step sets status, waits 2 or 5 seconds and continues from login.
        /// Only _user and the three shared status objects carry over between passes.
        /// </summary>
        IEnumerator _Test()
        {
            while (true)
            {
                status = "GWAS Login";
                JsonDic result = new JsonDic();
                // Yielding the returned Coroutine waits for the request to finish, so result is
                // filled before it is checked.
                yield return LoginReq(_account_id, _account_type, _hsp_uid, 0, result);
                if (result.GetString("result") != "ok")
                {
                    status = "GWAS Login fail : " + result.GetString("result");
                    yield return new WaitForSeconds(2.0f);
                    continue;
                }

                status = "GWAS Load User";
                // result is reused across steps; clearing it keeps the previous step's keys out of
                // this one.
                result.Clear();
                yield return LoadUserReq(result);
                if (result.GetString("result") != "ok")
                {
                    status = "GWAS Load User fail : " + result.GetString("result");
                    yield return new WaitForSeconds(2.0f);
                    continue;
                }

                status = "GWAS Enter Chat";
                result.Clear();
                yield return EnterChatReq(result);
                if (result.GetString("result") != "ok")
                {
                    status = "GWAS Enter Chat fail : " + result.GetString("result");
                    yield return new WaitForSeconds(2.0f);
                    continue;
                }


                status = "ChatServer connect :" + _user.ChattingServerIp + ":" + _user.ChattingServerPort;
                // These identity fields are what SendCertificateMsg later sends to the chat
                // server.
                chat_data.token = _user.ChattingServerToken;
                chat_data.user_uid = _user.UserUid;
                chat_data.name = _account_id;
                chat_data.class_type = 0x1;
                socket = new ChatSocket();
                socket.Data = chat_data;
                socket.ConnStatus = conn_status;
                socket.ChangeStatus = change_status;
                // ChatData.Clear only empties the message queue, so the fields set above survive.
                // Clearing conn_status drops flags left by an earlier socket, so the wait below
                // cannot end on a stale Disconnected.
                chat_data.Clear();
                conn_status.Clear();
                change_status.Clear();
                // The socket's ConnectComplete sets ConnectSuccess when the connect works; its
                // ShutdownFinished sets Disconnected.
                socket.ConnectToServer(_user.ChattingServerIp, _user.ChattingServerPort);
                // This wait has no timeout; it ends only when one of the two flags is set.
                while (true)
                {
                    if (conn_status.ConnectSuccess)
                        break;
                    if (conn_status.Disconnected)
                        break;
                    yield return new WaitForSeconds(0.1f);
                }
                // Each flag setter clears the others, so a later Disconnected wipes
                // ConnectSuccess. Both tests are made so either outcome counts as failure.
                if (!conn_status.ConnectSuccess || conn_status.Disconnected)
                {
                    status = "ChatServer connect fail 1:" + _user.ChattingServerIp + ":" + _user.ChattingServerPort;
                    yield return new WaitForSeconds(5.0f);
                    continue;
                }

                status = "Certificate ChatServer 1:" + _user.ChattingServerIp + ":" + _user.ChattingServerPort;
                // The server answers with an enter_game_channel notice, and ProcessMessage turns
                // that into Connected = true.
                socket.SendCertificateMsg();
                float wait_time = 0.0f;
                while (true)
                {
                    if (conn_status.Connected)
                        break;
                    if (conn_status.Disconnected)
                        break;

                    //process channel message
                    int process_count = chat_data.chat_list.Count;
                    for (var i = 0; i < process_count; ++i)
                    {
                        string m = chat_data.chat_list.Dequeue();
                        if (m == null)
                            break;
                        JsonDic message = Json.Deserialize(m) as JsonDic;
                        ProcessMessage(message);
                    }

                    // Adds 0.1 per pass, so the limit is reached after about 50 passes, roughly
                    // five seconds.
                    wait_time += 0.1f;
                    if (wait_time >= 5.0f)
                    {
                        // Marking Disconnected lets the timeout fail through the same check as a
                        // real disconnect.
                        conn_status.Disconnected = true;
                        break;
                    }
                    yield return new WaitForSeconds(0.1f);
                }
                // On failure the socket is shut down and cleared so the next pass starts without
                // it.
                if (!conn_status.Connected || conn_status.Disconnected)
                {
                    status = "Certificate ChatServer fail : " + _user.ChattingServerIp + ":" + _user.ChattingServerPort;
                    socket.Shutdown();
                    socket = null;
                    yield return new WaitForSeconds(2.0f);
                    continue;
                }

                status = "Certificate Complete : " + chat_data.channel_id.ToString();

                //main chat loop
                float next_change_channel_time = Time.time + UnityEngine.Random.Range(5.0f, 10.0f);
                float next_send_chat_time = Time.time + UnityEngine.Random.Range(0.1f, 1.0f);
                while (true)
                {
                    if (conn_status.Disconnected)
                        break;

                    //process channel message
                    int process_count = chat_data.chat_list.Count;
                    for (var i = 0; i < process_count; ++i)
                    {
                        string m = chat_data.chat_list.Dequeue();
                        if (m == null)
                            break;
                        JsonDic message = Json.Deserialize(m) as JsonDic;
                        ProcessMessage(message);
                    }

                    // Zero means nothing is scheduled. After one send the time is set to zero, so
                    // only one line is sent per channel until a change reschedules it.
                    if (next_send_chat_time != 0.0f && Time.time >= next_send_chat_time)
                    {
                        SendChatMessage();
                        next_send_chat_time = 0.0f;
                    }

                    if (next_change_channel_time != 0.0f && Time.time >= next_change_channel_time)
                    {
                        result.Clear();
                        // _ChangeChannel replaces the socket. When it reports ok, the new socket
                        // is already certified in the new channel.
                        yield return StartCoroutine(_ChangeChannel(result));
                        next_send_chat_time = Time.time + UnityEngine.Random.Range(0.1f, 1.0f);
                        // After the first change, further changes come every 2.0 to 2.5 seconds.
                        next_change_channel_time = Time.time + UnityEngine.Random.Range(2.0f, 2.5f);
                        if(result.GetString("result") != "ok")
                        {
                            //fail
                            status = "Change Channel fail";
                            yield return new WaitForSeconds(2.0f);
                            // Leaving the main loop shuts down the socket, and the outer loop
                            // starts again from login.
                            break;
                        }
                    }
                    yield return new WaitForSeconds(0.1f);
                }
                // socket may already be null if _ChangeChannel cleared it before failing.
                if (socket != null)
                {
                    socket.Shutdown();
                }
                socket = null;
            }
        }

        /// <summary>
        /// Asks the server to move to another channel, waits for the redirect notice, then
        /// reconnects and certifies on the server it names. The outcome is written to result as
        /// "ok" or "error"; every failure waits before reporting.
        /// </summary>
        IEnumerator _ChangeChannel(JsonDic result)
        {
            // The target channel comes from TelteLor.Util.IntRandom(1, 5) and may equal the
            // current one.
            int next_channel = TelteLor.Util.IntRandom(1, 5);
            status = "Change Channel To : " + next_channel.ToString();
            // A plain field: ConnectionStatus.Clear leaves it alone and it adds no revision. It
            // stays true until the socket or a system_ack sets it false.
            conn_status._try_changing_channel = true;
            // Same packet id as the chat line in SendChatMessage.
            NetWritePacket writePacket = new NetWritePacket(129);
            string sendJsonData = GetChangeChannelJsonData(next_channel);
            writePacket.WriteString(sendJsonData);
            socket.WritePacket(writePacket);

            float wait_time = 0.0f;
            // Ends when ProcessSinglePacket handles a change notice (ChangingChannel becomes true)
            // or ProcessMessage handles an error ack (ChangingChannel stays false).
            while (conn_status._try_changing_channel)
            {
                //process channel message
                int process_count = chat_data.chat_list.Count;
                for (var i = 0; i < process_count; ++i)
                {
                    string m = chat_data.chat_list.Dequeue();
                    if (m == null)
                        break;
                    JsonDic message = Json.Deserialize(m) as JsonDic;
                    ProcessMessage(message);
                }

                wait_time += 0.1f;
                // About 50 passes of 0.1, roughly five seconds.
                if (wait_time >= 5.0f)
                {
                    // Setting this also clears every other ConnectionStatus flag.
                    conn_status.ChangingChannel = false;
                    status = "Change Channel fail : time out : " + next_channel.ToString();
                    yield return new WaitForSeconds(5.0f);
                    result.Add("result", "error");
                    yield break;
                }
                yield return new WaitForSeconds(0.1f);
            }
            // After the loop, ChangingChannel tells a change notice (true) from an error ack
            // (false).
            if (!conn_status.ChangingChannel)
            {
                status = "Change Channel fail : " + next_channel.ToString();
                yield return new WaitForSeconds(2.0f);
                result.Add("result", "error");
                yield break;
            }
            // The target server comes from the change notice stored in change_status.
            _user.ChattingServerIp = change_status.ip;
            _user.ChattingServerPort = change_status.port;
            _user.ChattingServerToken = change_status.token;
            // ShutdownFinished does not raise Disconnected while ChangingChannel is true, so
            // closing the old socket is not treated as losing the connection.
            socket.Shutdown();
            socket = null;

            status = "ChatServer connect :" + _user.ChattingServerIp + ":" + _user.ChattingServerPort;
            socket = new ChatSocket();
            socket.Data = chat_data;
            socket.ConnStatus = conn_status;
            socket.ChangeStatus = change_status;
            // The clears come after the shutdown; they drop ChangingChannel and any messages left
            // from the old server.
            chat_data.Clear();
            conn_status.Clear();
            change_status.Clear();
            // Only the token changes; user_uid, name and class_type are kept from _Test because
            // ChatData.Clear leaves them.
            chat_data.token = _user.ChattingServerToken;
            socket.ConnectToServer(_user.ChattingServerIp, _user.ChattingServerPort);
            while (true)
            {
                if (conn_status.ConnectSuccess)
                    break;
                if (conn_status.Disconnected)
                    break;
                yield return new WaitForSeconds(0.1f);
            }
            if (!conn_status.ConnectSuccess || conn_status.Disconnected)
            {
                status = "ChatServer connect fail 2:" + _user.ChattingServerIp + ":" + _user.ChattingServerPort;
                yield return new WaitForSeconds(5.0f);
                result.Add("result", "error");
                yield break;
            }

            status = "Certificate ChatServer 2:" + _user.ChattingServerIp + ":" + _user.ChattingServerPort;
            socket.SendCertificateMsg();
            // Unlike the first certification in _Test, this wait has no timeout.
            while (true)
            {
                if (conn_status.Connected)
                    break;
                if (conn_status.Disconnected)
                    break;

                //process channel message
                int process_count = chat_data.chat_list.Count;
                for (var i = 0; i < process_count; ++i)
                {
                    string m = chat_data.chat_list.Dequeue();
                    if (m == null)
                        break;
                    JsonDic message = Json.Deserialize(m) as JsonDic;
                    ProcessMessage(message);
                }
                yield return new WaitForSeconds(0.1f);
            }
            if (!conn_status.Connected || conn_status.Disconnected)
            {
                status = "Certificate ChatServer fail : " + _user.ChattingServerIp + ":" + _user.ChattingServerPort;
                yield return new WaitForSeconds(2.0f);
                result.Add("result", "error");
                yield break;
            }
            result.Add("result", "ok");
            yield break;
        }

        /// <summary>
        /// Builds the channel-change request with type, sub_type and the target game_channel_id.
        /// </summary>
        string GetChangeChannelJsonData(int channel_id)
        {
            JsonDic jd = new JsonDic();
            jd.Add("type", "system_req");
            jd.Add("sub_type", "change_game_channel");
            jd.Add("game_channel_id", channel_id);
            return jd.ConvertToString();
        }

        /// <summary>
        /// Builds a local_chat request carrying the given text as msg.
        /// </summary>
        string GetChatJsonData(string message)
        {
            JsonDic jd = new JsonDic();
            jd.Add("type", "chat_req");
            jd.Add("sub_type", "local_chat");
            jd.Add("msg", message);
            return jd.ConvertToString();
        }

        /// <summary>
        /// Sends one fixed line of repeated digits on the current socket; it expects socket to be
        /// set, which the main loop makes sure of.
        /// </summary>
        public void SendChatMessage()
        {
            NetWritePacket writePacket = new NetWritePacket(129);
            string sendJsonData = GetChatJsonData("123456789012345678901234567890123456789012345678901234567890123456789012345678901234567890123456789012345678901234567890123456789012345678901234567890123456789012345678901234567890123456789012345678901234567890123456789012345678901234567890123456789012345678901234567890123456789012345678901234567890");
            writePacket.WriteString(sendJsonData);
            socket.WritePacket(writePacket);
        }

        /// <summary>
        /// Handles a message the socket has queued. It sets the flags and status that end the
        /// certification waits and cancels a channel change when the server rejects it. Other known
        /// sub_types are accepted and ignored, and types it does not list are dropped without a
        /// log.
        /// </summary>
        public void ProcessMessage(JsonDic dic_message)
        {
            if (!dic_message.ContainsKey("type"))
            {
                Debug.LogError("message key not found [type]");
                return;
            }

            if (dic_message.GetString("type") == "system_notify")
            {
                if (!dic_message.ContainsKey("sub_type"))
                {
                    Debug.LogError("message key not found [sub_type]");
                    return;
                }

                string sub_type = dic_message.GetString("sub_type");
                // This notice is what the certification waits look for. Setting Connected also
                // clears ConnectSuccess.
                if (sub_type == "enter_game_channel")
                {
                    int channel_id = dic_message.GetInt("game_channel_id");
                    status = "Channel : " + channel_id;
                    chat_data.channel_id = channel_id;
                    conn_status.Connected = true;
                }
                else if (sub_type == "enter_game_channel_others")
                {
                }
                else if (sub_type == "leave_game_channel_others")
                {
                }
                else
                {
                    Debug.LogWarning("unknown sub_type :" + sub_type);
                }
            }
            else if (dic_message.GetString("type") == "system_ack")
            {
                if (!dic_message.ContainsKey("sub_type"))
                {
                    Debug.LogError("message key not found [sub_type]");
                    return;
                }
                if (!dic_message.ContainsKey("result"))
                {
                    Debug.LogError("message key not found [result]");
                    return;
                }

                string sub_type = dic_message.GetString("sub_type");
                string result = dic_message.GetString("result");

                // Only error acks are handled; a successful change arrives as a system_notify that
                // ChatSocket handles itself.
                if (sub_type == "change_game_channel" && result == "error")
                {
                    string error_msg = dic_message.GetString("error_msg");
                    status = "Change Channel fail : " + error_msg;
                    // Ends the wait in _ChangeChannel; ChangingChannel is still false, so the
                    // change is reported as failed.
                    conn_status._try_changing_channel = false;
                }
            }
            else if (dic_message.GetString("type") == "chat_notify")
            {
                if (!dic_message.ContainsKey("sub_type"))
                {
                    Debug.LogError("message key not found [sub_type]");
                    return;
                }

                string sub_type = dic_message.GetString("sub_type");
                // These chat notices are accepted and ignored.
                if (sub_type == "local_chat")
                {
                }
                else if (sub_type == "notice")
                {
                }
                else if (sub_type == "notify_type_summon_guardian")
                {
                }
                else if (sub_type == "notify_type_fuse_guardian")
                {
                }
            }
        }

        /// <summary>
        /// Creates a child GameObject under parent, adds a bot to it and gives it its address and
        /// index. The loop starts on Unity's next Start call.
        /// </summary>
        public static ChatTest_Client Spawn(Transform parent, string server_ip, int index)
        {
            var go = new GameObject();
            go.transform.parent = parent;
            var client = go.AddComponent<ChatTest_Client>();
            client.Spawn(server_ip, index);
            return client;
        }

        /// <summary>
        /// With index 7 the account id and hsp_uid both become "chatbot_7", and the GameObject is
        /// given that name.
        /// </summary>
        public void Spawn(string server_ip, int i)
        {
            index = i;
            ServerAddr = server_ip;
            _hsp_uid = _account_id = "chatbot_" + index;
            name = _account_id;
        }

        #region HttpCalls

        /// <summary>
        /// Built on every read, so a redirect from login applies to the next request.
        /// </summary>
        public string BaseUri
        {
            get
            {
                return string.Format("http://{0}/GarriNex01/game", server_addr);
            }
        }

        public string ServerAddr
        {
            set
            {
                server_addr = value;
            }
        }

        /// <summary>
        /// Wrapper that runs _LoginReq; yield the returned Coroutine to wait for result.
        /// </summary>
        public Coroutine LoginReq(string account_id, string account_type, string hsp_uid, int is_activated, JsonDic result)
        {
            return StartCoroutine(_LoginReq(account_id, account_type, hsp_uid, is_activated, result));
        }

        public Coroutine EnterChatReq(JsonDic result)
        {
            return StartCoroutine(_EnterChatServerReq(result));
        }

        /// <summary>
        /// Asks the game server for a chat server. The "_chat" section goes to _user, from which
        /// _Test then reads the chat ip, port and token.
        /// </summary>
        IEnumerator _EnterChatServerReq(JsonDic result)
        {
            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();

            yield return SendReq("enter_chat_server_req", dic, dic_result);

            _user.OnLoadChatData(dic_result.GetDic("_chat"));
            result.CopyFrom(dic_result);
        }

        /// <summary>
        /// Logs in and stores the account values used by every later request. It copies the reply
        /// into result and acts on the optional fields ruid, server_type, notice_url,
        /// event_image_list and sr.
        /// </summary>
        IEnumerator _LoginReq(string account_id, string account_type, string hsp_uid, int is_activated, JsonDic result)
        {
            Debug.Log("login req to server : " + BaseUri);
            _account_id = account_id;
            _account_type = account_type;
            _hsp_uid = hsp_uid;

            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();

            dic.Add("magic_num", _magic_num);
            dic.Add("protocol_ver", protocol_version);
            dic.Add("refdata_rev", RefData.GetInstance().GetCurrentRevision());
            dic.Add("hsp_uid", hsp_uid);
            dic.Add("is_activated", is_activated);
            dic.Add("lang_code", TelteLor.UI.MultiLangTable.instance.GetLanguageCode());
            dic.Add("ab_code", 1);

            // Cleared first, so the login request itself carries an empty ruid.
            _ruid = string.Empty;
            yield return SendReq("login_req", dic, dic_result);
            try
            {
                // The copy comes first, so result holds the reply even when ruid is missing and
                // the lookup throws KeyNotFoundException.
                result.CopyFrom(dic_result);

                _ruid = dic_result["ruid"] as string;
            }
            catch (KeyNotFoundException e)
            {
                Debug.Log(e);
                Debug.Log("there is no ruid field");
            }

            // A "review" server type marks the sandbox's game user as a review user.
            if (result.ContainsKey("server_type") && "review" == result.GetString("server_type"))
            {
                GarriNexSandBox.instance.GetGameUserInfo().ReviewUser = true;
            }

            if (result.ContainsKey("notice_url"))
            {
                _notice_url = result.GetString("notice_url");
                Debug.Log("notice url : " + _notice_url);
            }

            if (result.ContainsKey("event_image_list"))
            {
                string image_list_str = result.GetString("event_image_list");
                Debug.Log(image_list_str);
                // Every element of the list must be a JsonDic for the foreach cast to work.
                _image_list = Json.Deserialize(image_list_str) as List<object>;
                foreach (JsonDic image_dic in _image_list)
                {
                    Debug.Log("image_list : " + image_dic.ConvertToString());
                }
            }

            // The new address is used by BaseUri from the next request on.
            if (result.ContainsKey("sr"))
            {
                server_addr = result.GetString("sr");
                Debug.LogWarning("server_addr redirected : " + server_addr);
            }

            if ("ok" != result.GetString("result"))
            {
                yield break;
            }
        }

        /// <summary>
        /// The JsonDic overload queues behind other requests, retries and parses the reply. The
        /// WebCallTextResult overload performs a single HTTP round.
        /// </summary>
        Coroutine SendReq(string message_id, JsonDic param, JsonDic result)
        {
            return StartCoroutine(_SendReq(message_id, param, result));
        }

        Coroutine SendReq(string message_id, JsonDic param, WebCallTextResult text_result)
        {
            return StartCoroutine(_SendReq(message_id, param, text_result));
        }

        /// <summary>
        /// Hashes the text with SHA1 and writes each of the 20 bytes as two lowercase hex digits,
        /// giving 40 characters; byte 10 becomes "0a" and 255 becomes "ff".
        /// </summary>
        string Digest(string plain_text)
        {
            // Byte 배열로 변환
            byte[] inputTextBytes = Encoding.Default.GetBytes(plain_text);
            StringBuilder hashed_password = new StringBuilder();

            // 해쉬 생성
            using (var sha1 = SHA1.Create())
            {
                byte[] b = sha1.ComputeHash(inputTextBytes);

                foreach (byte t in b)
                {
                    hashed_password.Append(Convert.ToInt32(t).ToString("x2"));
                }
            }
            return hashed_password.ToString();
        }

        /// <summary>
        /// One HTTP round. The request body is JSON plus "###" plus its SHA1 digest, gzipped,
        /// encrypted with the shared key from GarriNexConst and Base64 encoded into form field "r".
        /// The response goes through the same steps in reverse, and the text before "###" goes into
        /// text_result.data.
        /// </summary>
        IEnumerator _SendReq(string message_id, JsonDic param, WebCallTextResult text_result)
        {
            WWWForm req_data = new WWWForm();
            // These envelope keys are added to the caller's param dictionary, which is why the
            // outer _SendReq removes them before each try.
            param.Add("account_id", _account_id);
            param.Add("account_type", _account_type);
            param.Add("message_id", message_id);
            param.Add("ruid", _ruid);
            param.Add("platform", _platform);
            param.Add("req_time", string.Empty);

            string request_data = param.ConvertToString();

            string hashed_request = Digest(request_data);

            if (Debug.isDebugBuild)
            {
                Debug.Log("req : " + request_data);
            }

            // Example layout before compression: the JSON text, then "###", then its 40-character
            // digest.
            byte[] data_bytes = Encoding.UTF8.GetBytes(request_data + "###" + hashed_request);
            MemoryStream ms = new MemoryStream();
            // leaveOpen true keeps ms usable after Close. Close must come first, because it writes
            // the end of the gzip stream.
            GZipStream zipStream = new GZipStream(ms, CompressionMode.Compress, true);
            zipStream.Write(data_bytes, 0, data_bytes.Length);
            zipStream.Close();

            // The compressed bytes are encrypted with the shared key and Base64 encoded for the
            // form.
            byte[] encrypted_request = EncryptUtil.Encrypt(ms.GetBuffer(), GarriNexConst.GetInstance()._data_encrypt_key);
            string encoded_request = Convert.ToBase64String(encrypted_request);
            req_data.AddField("r", encoded_request);

            var headers = req_data.headers;
            // The request goes out with an empty User-Agent header.
            headers.Add("User-Agent", string.Empty);

            using (WWW www = new WWW(BaseUri, req_data.data, headers))
            {
                // Polls the request every 0.1 seconds rather than every frame.
                while (!www.isDone)
                {
                    yield return new WaitForSeconds(0.1f);
                }

                // On transport errors the failure details are written into result_dic, which the
                // outer _SendReq supplied as its result.
                if (www.error != null)
                {
                    text_result.result_dic.Add("result", "HttpCallFail");
                    text_result.result_dic.Add("http_call_error", www.error);
                    text_result.success = false;
                    Debug.LogError("send req [" + message_id + "]- error : " + www.error);
                    yield break;
                }

                byte[] bytes_from_www = www.bytes;
                string decompressed_response;
                try
                {
                    // Undoes the request encoding in reverse order: Base64 text, then decryption,
                    // then gunzip, then UTF-8.
                    byte[] decoded_response = Convert.FromBase64String(Encoding.UTF8.GetString(bytes_from_www));
                    byte[] decrypted_response = EncryptUtil.Decrypt(decoded_response, GarriNexConst.GetInstance()._data_encrypt_key);
                    decompressed_response = Encoding.UTF8.GetString(GZipStream.UncompressBuffer(decrypted_response));
                }
                catch (Exception e)
                {
                    text_result.result_dic.Add("result", "HttpCallFail");
                    text_result.success = false;
                    Debug.LogError("send req [" + message_id + "]- invalid response : " + e.Message);
                    yield break;
                }
                // "###" has no regex special characters, so this is a plain split. A wrong part
                // count is only logged, and r[0] is used either way; a reply with no separator
                // yields the whole text.
                string[] r = Regex.Split(decompressed_response, "###");
                if (r.Length != 2)
                {
                    Debug.LogError("invalid decompressed response!");
                }
                text_result.data = r[0];
                text_result.raw_data = decompressed_response;
                text_result.success = true;

                if (Debug.isDebugBuild)
                {
                    Debug.Log("send req [" + message_id + "] size[" + www.bytes.Length.ToString("N0") + " -> " + text_result.data.Length.ToString("N0") + "] - " + text_result.data);
                }
            }
        }

        /// <summary>
        /// Queued, retrying request: waits for any other request from this bot, then repeats single
        /// HTTP rounds until one succeeds and merges the parsed JSON reply into result. It fails
        /// early with "lost connection" when no account is set.
        /// </summary>
        IEnumerator _SendReq(string message_id, JsonDic param, JsonDic result)
        {
            if (string.IsNullOrEmpty(_account_id))    //정상연결 안됐을때
            {
                if (result.ContainsKey("result"))
                    result.Remove("result");
                result.Add("result", "lost connection");
                yield break;
            }

            // Keeps checking the account while waiting, so a bot that loses its account id stops
            // queueing.
            while (sending_msg)
            {
                if (string.IsNullOrEmpty(_account_id))    //정상연결 안됐을때
                {
                    if (result.ContainsKey("result"))
                        result.Remove("result");
                    result.Add("result", "lost connection");
                    yield break;
                }
                yield return new WaitForSeconds(0.1f);
            }
            sending_msg = true;

            WebCallTextResult text_result = new WebCallTextResult();

            // Repeats until a round succeeds, with no wait between rounds.
            while (true)
            {
                // Removes the envelope keys the inner round added on the last try, so it can add
                // them again.
                param.Remove("account_id");
                param.Remove("account_type");
                param.Remove("message_id");
                param.Remove("ruid");
                param.Remove("platform");
                param.Remove("req_time");

                // result is cleared and handed to the inner round, so failure keys land in it and
                // are wiped before the next try.
                result.Clear();
                text_result.result_dic = result;
                text_result.success = false;
                yield return StartCoroutine(_SendReq(message_id, param, text_result));

                if (text_result.success)
                {
                    // The reply text is parsed as a JSON object and its keys merged into result.
                    JsonDic result_from_web = Json.Deserialize(text_result.data) as JsonDic;
                    result.CopyFrom(result_from_web);
                }
                else
                {
                    continue;
                }
                break;
            }



            // Released only after a successful round, letting the next queued request go.
            sending_msg = false;
        }

        public Coroutine LoadUserReq(JsonDic result)
        {
            return StartCoroutine(_LoadUserReq(result));
        }

        /// <summary>
        /// Loads the user record into _user, including its time service and event shop, and sets
        /// UserAppReviewed.
        /// </summary>
        IEnumerator _LoadUserReq(JsonDic result)
        {
            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();

            yield return SendReq("load_user_req", dic, dic_result);

            _user.OnLoadUser(dic_result.GetArray("_user_game"));
            _user.GetUserTimeService().Parse(dic_result.GetArray("_user_time_service"));
            _user.GetUserEventShop().Parse(dic_result.GetArray("_user_event_shop"));

            string app_review_data = dic_result.GetString("review_data");
            // Empty review_data gives false; any other text gives true.
            _user.UserAppReviewed = app_review_data.Length == 0 ? false : true;

            result.CopyFrom(dic_result);
        }

		#endregion

        /// <summary>
        /// Holds the server named in a channel-change notice. Each setter counts a revision, so
        /// readers can tell whether new data has arrived since UpdateFinished.
        /// </summary>
        public class ChangeServerStatus
        {
            string _ip = default(string);
            int _port = default(int);
            string _token = default(string);

            bool _need_to_change_server = false;

            int _cur_revision = 0;
            int _revision = 0;

            public ChangeServerStatus()
            {

            }

            /// <summary>
            /// Each setter raises the revision and marks a pending change; ProcessSinglePacket sets
            /// all three, so one notice raises _revision by 3.
            /// </summary>
            public string ip
            {
                get { return _ip; }
                set
                {
                    _ip = value;
                    _revision++;
                    _need_to_change_server = true;
                }
            }

            public int port
            {
                get { return _port; }
                set
                {
                    _port = value;
                    _revision++;
                    _need_to_change_server = true;
                }
            }

            public string token
            {
                get { return _token; }
                set
                {
                    _token = value;
                    _revision++;
                    _need_to_change_server = true;
                }
            }

            /// <summary>
            /// Resets only the values; the revision counters and the pending flag stay as they are.
            /// </summary>
            public void Clear()
            {
                _ip = string.Empty;
                _port = 0;
                _token = string.Empty;
            }

            public bool IsNeedToChangeServer()
            {
                return _need_to_change_server;
            }

            public void SocketDisconnected()
            {
                _need_to_change_server = false;
            }

            /// <summary>
            /// True while some setter has run since the last UpdateFinished.
            /// </summary>
            public bool IsRevisionChanged()
            {
                return _cur_revision != _revision ? true : false;
            }

            /// <summary>
            /// Marks everything up to the current revision as handled and drops the pending change.
            /// </summary>
            public void UpdateFinished()
            {
                Clear();
                _need_to_change_server = false;
                _cur_revision = _revision;
            }
        }

        /// <summary>
        /// Connection flags shared between the coroutines and ChatSocket. Every property setter
        /// first clears all flags and then sets its own, so at most one of them is true after any
        /// set; for example, setting Connected after ConnectSuccess leaves ConnectSuccess false.
        /// _try_changing_channel is not among the flags Clear resets.
        /// </summary>
        public class ConnectionStatus
        {
            public bool _connecting = default(bool);
            public bool _connect_success = default(bool);
            public bool _connect_failed = default(bool);
            public bool _connected = default(bool);
            public bool _disconnected = default(bool);
            public bool _changing_channel = default(bool);
            public bool _try_changing_channel = default(bool);

            int _cur_revision = 0;
            int _revision = 0;

            public ConnectionStatus()
            {

            }

            /// <summary>
            /// Also resets both revision counters to zero, so just after any setter _revision is 1
            /// and _cur_revision is 0.
            /// </summary>
            public void Clear()
            {
                _connecting = false;
                _connect_success = false;
                _connect_failed = false;
                _connected = false;
                _disconnected = false;
                _changing_channel = false;
                _cur_revision = 0;
                _revision = 0;
            }

            /// <summary>
            /// True when a setter has run since the counters last matched.
            /// </summary>
            public bool StatusChanged()
            {
                return _cur_revision != _revision ? true : false;
            }

            public void UpdateFinishied()
            {
                Clear();
                _cur_revision = _revision;
            }

            public bool Connecting
            {
                get
                {
                    return _connecting;
                }
                set
                {
                    Clear();
                    _connecting = value;
                    _revision++;
                }
            }

            public bool ConnectSuccess
            {
                get
                {
                    return _connect_success;
                }
                set
                {
                    Clear();
                    _connect_success = value;
                    _revision++;
                }
            }

            public bool ConnectFailed
            {
                get
                {
                    return _connect_failed;
                }
                set
                {
                    Clear();
                    _connect_failed = value;
                    _revision++;
                }
            }

            public bool Connected
            {
                get
                {
                    return _connected;
                }
                set
                {
                    Clear();
                    _connected = value;
                    _revision++;
                }
            }

            public bool Disconnected
            {
                get
                {
                    return _disconnected;
                }
                set
                {
                    Clear();
                    _disconnected = value;
                    _revision++;
                }
            }

            public bool ChangingChannel
            {
                get
                {
                    return _changing_channel;
                }
                set
                {
                    Clear();
                    _changing_channel = value;
                    _revision++;
                }
            }
        }

        /// <summary>
        /// Identity the certificate message sends, the current channel id, and the queue of raw
        /// JSON messages the socket hands to the coroutines.
        /// </summary>
        public class ChatData
        {
            public string token;
            public string name;
            public byte class_type;
            public int user_uid;

            public int revision_id;
            public int channel_id;

            public Queue<string> chat_list = new Queue<string>();

            public ChatData()
            {
            }

            /// <summary>
            /// Called from ChatSocket for every message it does not handle itself; revision_id
            /// counts all messages added.
            /// </summary>
            public void AddMessage(string message)
            {
                chat_list.Enqueue(message);
                revision_id++;
            }

            /// <summary>
            /// Empties only the queue; identity, channel id and revision_id stay.
            /// </summary>
            public void Clear()
            {
                chat_list.Clear();
            }
        }

        /// <summary>
        /// Chat connection on top of AsyncSocket. It reports connect and shutdown through
        /// ConnectionStatus, handles channel-change notices itself and queues every other message
        /// into ChatData.
        /// </summary>
        public class ChatSocket : AsyncSocket
        {
            protected ChatData chat_data;
            protected ConnectionStatus conn_status;
            protected ChangeServerStatus change_status;

            public ChatSocket()
                : base()
            {
            }

            /// <summary>
            /// Reads the connected state of the base class's socket, or false before one exists.
            /// </summary>
            public bool IsConnected()
            {
                if (socket == null)
                {
                    return false;
                }
                return socket.Connected;
            }

            /// <summary>
            /// Write-only; the three shared objects must be set before ConnectToServer, because the
            /// callbacks below use them.
            /// </summary>
            public ChatData Data
            {
                set
                {
                    chat_data = value;
                }
            }

            public ConnectionStatus ConnStatus
            {
                set
                {
                    conn_status = value;
                }
            }

            public ChangeServerStatus ChangeStatus
            {
                set
                {
                    change_status = value;
                }
            }

            /// <summary>
            /// Identifies the bot to the chat server with the token, uid, name and class type from
            /// ChatData.
            /// </summary>
            public void SendCertificateMsg()
            {
                NetWritePacket writePacket = new NetWritePacket(1);
                Debug.Log("Connect to ChatServer Complete. CharName : "  + chat_data.name);
                JsonDic jdCert = new JsonDic();
                jdCert.Add("type", "system_req");
                jdCert.Add("sub_type", "certificate_client");
                jdCert.Add("token", chat_data.token);
                jdCert.Add("user_uid", chat_data.user_uid);
                jdCert.Add("name", chat_data.name);
                jdCert.Add("class_type", chat_data.class_type);
                writePacket.WriteString(jdCert.ConvertToString());
                base.WritePacket(writePacket);
            }

            /// <summary>
            /// The base call runs first, so connected holds the outcome before it is checked.
            /// </summary>
            protected override void ConnectComplete(IAsyncResult ar)
            {
                base.ConnectComplete(ar);

                if (connected)
                {
                    conn_status.ConnectSuccess = true;
                }
            }

            /// <summary>
            /// Reports Disconnected except while a channel change is in progress.
            /// </summary>
            protected override void ShutdownFinished()
            {
                if (!conn_status.ChangingChannel)
                {
                    conn_status.Disconnected = true;
                }
            }

            /// <summary>
            /// Each packet holds one JSON string. Channel-change notices are consumed here;
            /// everything else goes to the queue unparsed and is parsed again by the coroutines.
            /// </summary>
            protected override void ProcessSinglePacket(ref NetReadPacket packet)
            {
                string raw_message = packet.ReadString();
                JsonDic jsonDicMessage = (JsonDic)Json.Deserialize(raw_message);

                string type = jsonDicMessage.GetString("type");
                string sub_type = jsonDicMessage.GetString("sub_type");

                // CompareTo returning 0 means the strings are equal.
                if ((type.CompareTo("system_notify") == 0) && (sub_type.CompareTo("change_game_channel") == 0))
                {
                    change_status.ip = jsonDicMessage.GetString("ip");
                    change_status.port = jsonDicMessage.GetInt("port");
                    change_status.token = jsonDicMessage.GetString("token");

                    // An empty ip is only logged; _ChangeChannel still tries to connect to it.
                    if (string.IsNullOrEmpty(change_status.ip))
                    {
                        Debug.Log("channel server ip is null" + change_status.ip);
                    }

                    // ChangingChannel is set before the try flag is cleared, so when
                    // _ChangeChannel sees the try flag drop, ChangingChannel already reads true.
                    conn_status.ChangingChannel = true;
                    conn_status._try_changing_channel = false;
                }
                else
                {
                    chat_data.AddMessage(raw_message);
                }
            }

        }

        /// <summary>
        /// Result of one HTTP round. result_dic is the caller's own dictionary, data is the reply
        /// text before "###", and raw_data is the whole decompressed text.
        /// </summary>
        public class WebCallTextResult : IDisposable
        {
            public JsonDic result_dic;
            public string data;
            public string raw_data;

            public bool success;

            public WebCallTextResult()
            {
            }

            /// <summary>
            /// Drops the references so the dictionary and strings are no longer held here.
            /// </summary>
            public void Dispose()
            {
                this.result_dic = null;
                this.data = null;
                this.raw_data = null;
            }
        }
    }
}
