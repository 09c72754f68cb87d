/*
 * Keeps one TCP connection to a chat server: it fetches the server address and token from the
 * sandbox, connects with a non-blocking socket, authenticates, then exchanges JSON strings wrapped
 * in length-prefixed packets. The Step field acts as a small state machine. Update turns
 * Disconnect and DisconnectByPeer into WaitReconnect with a 5-second timer, and when the timer
 * expires it calls Check_n_Connect, which reruns the connect-and-certify sequence. Coroutines poll
 * flags every 0.1 s, and the socket callbacks or ProcessSinglePacket clear those flags. Outgoing
 * packets queue in pending_list and go out as one batched send at a time, under a lock.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using TelteLor;
using TelteLor.Net;
using TelteLor.UI;
using TelteLor.MiniJSON;
using GarriNex.SandBox;

namespace GarriNex.MainUI
{
	public class UI_Chat_Client : MonoBehaviour
	{
		#region UI Client Fields
		/// <summary>
		/// Receives every decoded server message, and also the local notices that SendClientNofity
		/// builds.
		/// </summary>
		public delegate void ProcessMessageHandle( JsonDic json );
		/// <summary>
		/// Connect lasts through TryToConnect, InChannel follows a successful certificate, and
		/// ChangeChannel covers a channel switch. SetDisconnect sets Disconnect and
		/// DisconnectByPeer, and Update consumes them. WaitReconnect is the idle state, with an
		/// optional timer.
		/// </summary>
		public enum Step
		{
			None,
			Connect,
			InChannel,
			ChangeChannel,
			Disconnect,
			DisconnectByPeer,
			WaitReconnect,
		}
		/// <summary>
		/// Time.time at which WaitReconnect fires a reconnect; 0 means no reconnect is scheduled.
		/// </summary>
		protected float	step_end_time;			
		protected Step		step;									// 현재 진행중인 단계
		protected string		server;									// 서버 접속 후, 구성을 완료하기 전까지 ip를 기록해두는 용도
		protected int			port;									// 서버 접속 후, 구성을 완료하기 전까지 port를 기록해두는 용도
		protected string		token;									// 서버 접속 후, 구성을 완료하기 전까지 token을 기록해두는 용도
		protected int			user_uid;								// 서버 접속 후, 구성을 완료하기 전까지 user_uid를 기록해두는 용도
		protected string		nick_name;								// 서버 접속 후, 구성을 완료하기 전까지 nick_name를 기록해두는 용도
		protected byte			class_type;								// 서버 접속 후, 구성을 완료하기 전까지 class_type을 기록해두는 용도
		/// <summary>
		/// Stays -1 until the server sends an enter_game_channel notify.
		/// </summary>
		protected int 			channel_id = -1;						// 현재 채널 ID를 저장합니다.

		// socket
		protected Socket		socket = null;							// 서버 접속 후, 유지시키는 소켓 커넥션
		protected bool			wait_connect = false;					// Task단계에서 connect가 완료되었는지를 확인하기 위한 변수
		protected bool			wait_certificate = false;				// Task단계에서 서버 인증이 완료되었는지를 확인하기 위한 변수
		protected bool			wait_change_channel = false;			// Task단계에서 채널 변경이 완료되었는지를 검사하기 위한 변수
		protected bool			change_channel_result = false;			// Task단계에서 채널 변경의 결과를 받기 위한 변수
		/// <summary>
		/// Holds bytes from earlier receives that did not yet form a whole packet; offset is how
		/// many such bytes sit at the front.
		/// </summary>
		protected NetBuffer		recv_buffer = new NetBuffer();			// Async 수신 버퍼
		protected List<NetWritePacket>	pending_list = new List<NetWritePacket>();	// Async 송신 버퍼 리스트
		/// <summary>
		/// True while a BeginSend is in flight; WritePacket then only queues, and WriteComplete
		/// starts the next batch.
		/// </summary>
		protected bool			sending;								// Async 송신 중임을 알림
		protected ProcessMessageHandle	process_message_handle;			// 채팅 메세지 처리용 핸들
		#endregion

		public int GetCurrentChannel()
		{
			return channel_id;
		}

		public void SetMessageHandle( ProcessMessageHandle pm )
		{
			process_message_handle = pm;
		}	

		/// <summary>
		/// Wraps a local notice in the same JSON shape as a server system_notify, so the handler
		/// shows it like one; the handler is invoked without a null check, so SetMessageHandle must
		/// run before any connect attempt.
		/// </summary>
		public void SendClientNofity( string msg )
		{
			JsonDic json = new JsonDic();
			json.Add( "type" , "system_notify" );
			json.Add( "sub_type" , "client_system" );
			json.Add( "msg" , msg );
			process_message_handle( json );
		}

		#region Unity Event

		void Awake()
		{			
			// With step_end_time at 0, Update never reconnects by itself; the first connection
			// happens only when Check_n_Connect is called.
			step = Step.WaitReconnect;
			step_end_time = 0f;
		}

		void Start() { }
		
		void Update() 
		{ 
			if( step == Step.WaitReconnect )
			{
				// Example: a drop noticed at Time.time 12.0 sets the timer to 17.0, and the first
				// frame at or after 17.0 resets it to 0 before connecting, so each timer yields
				// one attempt.
				if( step_end_time != 0f && Time.time >= step_end_time )
				{
					step_end_time = 0f;
					Check_n_Connect();
				}
			}
			else if( step == Step.Disconnect )
			{
				step = Step.WaitReconnect;
				step_end_time = Time.time + 5f;
			}
			else if( step == Step.DisconnectByPeer )
			{
				// Only a peer-side close shows the disconnected notice here; the other paths have
				// already sent their own notice.
				step = Step.WaitReconnect;
				step_end_time = Time.time + 5f;
				SendClientNofity( "CHAT_MESSAGE_DISCONNECTED" );
			}
		}
		#endregion

		#region Network
		public Coroutine Check_n_Connect()
		{
			// Does nothing unless step is WaitReconnect, so calling it while connected or
			// mid-connect is harmless.
			return StartCoroutine( _Check_n_Connect() );
		}
		public Coroutine TryToChangeChannel( int target_channel )
		{
			return StartCoroutine( _TryToChangeChannel( target_channel ) );
		}		

		protected IEnumerator _Check_n_Connect()
		{
			if( step == Step.WaitReconnect )
			{
				// Drops any leftover socket so the callbacks of the old connection no longer match
				// the socket field.
				if( socket != null )
				{
					Shutdown( socket );
					socket = null;
				}
				
				JsonDic result = new JsonDic();
				yield return StartCoroutine( TryToConnect( result ) );

				if( result.GetString( "result" ) != "ok" )
				{
					// SetDisconnect ignores repeats, so this only matters if TryToConnect left
					// step outside the disconnect states.
					SetDisconnect( false );
					yield break;
				}
			}
		}

		protected void SetDisconnect( bool reset_by_peer )
		{
			// Only an active step (None, Connect, InChannel, ChangeChannel) moves to a disconnect
			// state. Repeated failures therefore arm one reconnect timer per drop, not several.
			if( step != Step.WaitReconnect && 
				step != Step.Disconnect &&
				step != Step.DisconnectByPeer )
			{
				if( reset_by_peer == true )
				{
					step = Step.DisconnectByPeer;
				}
				else
				{
					step = Step.Disconnect;
				}	
			}
		}

		// 채팅 서버 접속 정보를 받고, Socket을 하나 생성해 접속한 뒤 인증까지 진행한다.
		protected IEnumerator TryToConnect( JsonDic result )
		{
			// Leaving WaitReconnect here is what lets SetDisconnect record a failure later in this
			// sequence.
			step = Step.Connect;
			SendClientNofity( "CHAT_MESSAGE_TRY_TO_CONNECT_SERVER" );
			
			result.Clear();
			// On "ok", the game user info holds the chat server ip, port and token that are read
			// next.
			yield return GarriNexSandBox.instance.EnterChatReq( result );
			if( result.GetString( "result" ) != "ok" )
			{
				SendClientNofity( "CHAT_MESSAGE_CONNECT_FAIL" );
				SetDisconnect( false );
				yield break;
			}

			// Copied into fields because Certificate and a channel change read them later, after
			// this coroutine has moved on.
			GameUser gu = GarriNexSandBox.instance.GetGameUserInfo();
			server				= gu.ChattingServerIp;
			port				= gu.ChattingServerPort;
			token				= gu.ChattingServerToken;
			user_uid			= gu.UserUid;
			nick_name			= gu.GetCurCharacter().Name;
			class_type			= gu.GetCurCharacter().Class;

			result.Clear();
			yield return StartCoroutine( ConnectToServer( server, port, result ) );
			if( result.GetString( "result" ) != "ok" )
			{
				SendClientNofity( "CHAT_MESSAGE_CONNECT_FAIL" );
				SetDisconnect( false );
				yield break;
			}
			SendClientNofity( "CHAT_MESSAGE_CONNECT_SUCCESS" );
			
			result.Clear();
			// step stays Connect until the server's enter_game_channel notify clears
			// wait_certificate.
			yield return StartCoroutine( Certificate( result ) );
			if( result.GetString( "result" ) != "ok" )
			{
				SendClientNofity( "CHAT_MESSAGE_DISCONNECTED" );
				SetDisconnect( false );
				yield break;
			}
			step = Step.InChannel;
		}

		// NetTask_Chat_TryToChangeChannel : 채팅 서버로 채널 변경에 대한 Sys 메시지를 보내고, 기존 Socket은 끊는다.
		protected IEnumerator _TryToChangeChannel( int target_channel )
		{
			JsonDic result = new JsonDic();

			// A switch is only attempted from InChannel; the result dictionary records why one was
			// refused.
			if( step != Step.InChannel )
			{
				result.Add( "result" , "not connected" );
				yield break;
			}
			
			if( channel_id == target_channel )
			{
				result.Add( "result" , "same channel" );
				yield break;
			}

			// ChangeChannel also blocks SendChatMessage for the duration of the switch.
			step = Step.ChangeChannel;

			// 채팅 서버에 채널 변경을 요청하고
			NetWritePacket writePacket = new NetWritePacket( 129 );
			JsonDic json = new JsonDic();
			json.Add( "type" , "system_req" );
			json.Add( "sub_type" , "change_game_channel" );
			json.Add( "game_channel_id" , target_channel );
			
			writePacket.WriteString( json.ConvertToString() );
			
			// Both flags are set before sending, so a reply that the receive callback handles
			// before the loop starts still ends the wait.
			wait_change_channel = true;
			change_channel_result = false;
			WritePacket( writePacket );
			// Waits up to 10 seconds, polling every 0.1 s, for ProcessSinglePacket to clear
			// wait_change_channel. A timeout disconnects, so a reconnect is scheduled.
			float wait_time = Time.time;
			// Waits up to 10 s; a timeout marks a disconnect, so Update schedules a reconnect.
			while( wait_change_channel == true )
			{
				if( socket == null )
				{
					result.Add( "result" , "socket invalid" );
					yield break;
				}
				else if( socket.Connected == false )
				{
					result.Add( "result" , "socket disconnected" );
					yield break;
				}
				else if( (Time.time - wait_time) > 10f )
				{
					// Request TimeOut
					result.Add( "result" , "time out" );
					SetDisconnect( false );
					yield break;
				}
				yield return new WaitForSeconds( 0.1f );
			}
			
			// The server may close the old connection on its own once the change is accepted.
			if( socket == null || socket.Connected == false )
			{
				Shutdown( socket );
				socket = null;
				
				// 끊어진 처리 해주고.
				SetDisconnect( false );
				yield break;
			}
			
			// The change failed, either through a system_ack or through a notify without ip, port
			// and token; the current connection stays in use.
			if( change_channel_result == false )
			{
				step = Step.InChannel;
				result.Add( "result" , "change channel fail" );
				yield break;
			}

			// 추가로 id, ip를 읽어 처리
			// 성공 시 기존 소켓을 끊고 각 정보로 연결하여 Certificate 과정까지 실행한다.
			if( socket != null )
			{
				// On success, ProcessSinglePacket has already replaced server, port and token, so
				// the reconnect below targets the new server and certifies with the new token.
				Shutdown( socket );
				socket = null;
			}
			
			SendClientNofity( "CHAT_MESSAGE_TRY_TO_CONNECT_SERVER" );

			result.Clear();
			yield return StartCoroutine( ConnectToServer( server , port , result ) );
			if( result.GetString( "result" ) != "ok" )
			{
				SendClientNofity( "CHAT_MESSAGE_CONNECT_FAIL" );
				SetDisconnect( false );
				yield break;
			}
			SendClientNofity( "CHAT_MESSAGE_CONNECT_SUCCESS" );

			result.Clear();
			yield return StartCoroutine( Certificate( result ) );
			if( result.GetString( "result" ) != "ok" )
			{
				SendClientNofity( "CHAT_MESSAGE_DISCONNECTED" );
				SetDisconnect( false );
				yield break;
			}
			step = Step.InChannel;
		}

		/// <summary>
		/// Resolves the host and starts a connect to its first address. ConnectComplete clears
		/// wait_connect. A null socket after the wait means failure, whether from a callback error
		/// or the 10-second timeout.
		/// </summary>
		protected IEnumerator ConnectToServer( string s , int p , JsonDic result )
		{
			// Stored before validation, so the failure messages and later reconnects use this
			// address.
			server = s;
			port = p;
			
			// 서버 주소 유효성 검사
			if( string.IsNullOrEmpty( s ) )
			{
				result.Add( "result" , "server ip is null" );
				yield break;
			}

			// server address resolve
			IPAddress[] addresses = null;
			
			try
			{
				// Dns.GetHostAddresses is a blocking call, so the frame waits for name resolution.
				addresses = Dns.GetHostAddresses( server );
			
				if( addresses.Length <= 0 )
				{
					result.Add( "result" , "can't resolve address : " + server );
					yield break;
				}
			}
			catch( Exception e )
			{
				result.Add( "result" , e.ToString() );
				yield break;
			}
			
			// socket connect			
			try
			{
				// Set before BeginConnect, because the callback may clear it before this method
				// continues.
				wait_connect = true;
				socket = new Socket( AddressFamily.InterNetwork , SocketType.Stream, ProtocolType.Tcp );
				socket.Blocking = false;
				socket.BeginConnect( new IPEndPoint(addresses[0], port), new AsyncCallback(ConnectComplete), socket );
			}
			catch( Exception e )
			{
				result.Add( "result" , e.ToString() );
				yield break;
			}
			
			float wait_time = Time.time;
			while( wait_connect == true )
			{
				if( (Time.time - wait_time) >= 10f )
				{
					// timeout
					Shutdown( socket );
					socket = null;
					break;
				}
				yield return new WaitForSeconds( 0.1f );
			}
			
			if( socket == null )
			{
				result.Add( "result" , "connect fail : " + server + " : " + port );
				yield break;
			}

			result.Add( "result" , "ok" );
		}

		/// <summary>
		/// Sends the token and character data, then waits up to 5 s for the enter_game_channel
		/// notify, which clears wait_certificate and sets channel_id.
		/// </summary>
		protected IEnumerator Certificate( JsonDic result )
		{
			// 인증핸드쉐이킹
			NetWritePacket writePacket = new NetWritePacket( 1 );
			JsonDic json = new JsonDic();
			json.Add( "type" , "system_req" );
			json.Add( "sub_type" , "certificate_client" );
			json.Add( "token" , token );
			json.Add( "user_uid" , user_uid );
			json.Add( "name" , nick_name );
			json.Add( "class_type" , class_type );
			
			writePacket.WriteString( json.ConvertToString() );
			
			wait_certificate = true;
			WritePacket( writePacket );
			float wait_time = Time.time;
			while( wait_certificate == true )
			{
				if( socket == null )
				{
					result.Add( "result" , "socket invalid" );
					yield break;
				}
				else if( socket.Connected == false )
				{
					result.Add( "result" , "socket disconnected" );
					yield break;
				}
				else if( (Time.time - wait_time) > 5f )
				{
					// Request TimeOut
					result.Add( "result" , "request time out" );
					// A timeout closes the socket here, unlike the change-channel timeout, which
					// only calls SetDisconnect.
					Shutdown( socket );
					socket = null;
					yield break;
				}
				yield return new WaitForSeconds( 0.1f );
			}

			result.Add( "result" , "ok" );
		}
		#endregion

		#region NetTask_Chat_RecvMessage
		/// <summary>
		/// Called by ReceiveComplete for each complete packet; a packet that NetReadPacket rejects
		/// is logged and skipped, and parsing goes on with the next.
		/// </summary>
		public void ProcessSinglePacket( ref byte[] buffer, int offset, int PacketSize )
		{
			NetReadPacket readPacket = new NetReadPacket();
			if( readPacket.Create( ref buffer , offset , PacketSize ) == false )
			{
				Debug.LogError( "create NetPacket fail !" );
				return;
			}

			ProcessSinglePacket( ref readPacket );
		}		

		
		// 연결된 Socket으로 전달받은 메시지를 처리한다.
		protected virtual void ProcessSinglePacket( ref NetReadPacket packet )
		{
			// Runs inside ReceiveComplete, an asynchronous socket callback, so the flags and the
			// handler are touched from that callback's thread.
			string json_string = packet.ReadString();
			TelteLor.MiniJSON.JsonDic json = (TelteLor.MiniJSON.JsonDic)TelteLor.MiniJSON.Json.Deserialize(json_string);
			// Messages without type or sub_type never reach the handler.
			if( json.ContainsKey("type") == false || json.ContainsKey("sub_type") == false )
			{
				Debug.LogError( "message invalid : " +json_string );
				return;
			}

			string type = json.GetString("type");
			string sub_type = json.GetString("sub_type");
			
			if( type == "system_notify" )
			{
				if( sub_type == "enter_game_channel" )
				{
					channel_id = json.GetInt( "game_channel_id" );
					// enter_game_channel is the certificate reply that Certificate waits for.
					wait_certificate = false;
				}
				else if( sub_type == "change_game_channel" )
				{
					// 결과가 성공이면 토큰, ip, 포트가 변경되어 따라오므로 변경해준다.
					change_channel_result = false;
					// The change counts as successful only if ip, port and token are all present.
					if( json.ContainsKey("ip") == true && 
						json.ContainsKey("port") == true &&
					    json.ContainsKey("token") == true )
					{
						change_channel_result = true;
						server = json.GetString( "ip" );
						port = json.GetInt( "port" );
						token = json.GetString( "token" );
						change_channel_result = true;
					}
					
					wait_change_channel = false;
				}				
			}
			else if( type == "system_ack" )
			{
				// A system_ack for the change ends the wait as a failure.
				if( sub_type == "change_game_channel" )
				{
					wait_change_channel = false;
					change_channel_result = false;
				}
			}			
			
			// Every valid message, including the system ones handled above, is also passed on to
			// the handler.
			if( process_message_handle != null )
			{
				process_message_handle( json );
			}			
		}


		/// <summary>
		/// Runs as the BeginConnect callback. On success it empties the receive buffer and starts
		/// the receive loop. On failure it closes the socket and clears the field only if that
		/// socket is still the current one. In both cases it ends the wait in ConnectToServer.
		/// </summary>
		protected virtual void ConnectComplete( IAsyncResult ar )
		{
			Socket connect_socket = (Socket)ar.AsyncState;
			try
			{				
				if( connect_socket == null )
				{
					Debug.LogError( "socket is null" );
				}
				
				connect_socket.EndConnect( ar );
				recv_buffer.offset = 0;
				StartReceive( connect_socket );
				Debug.Log( "ConnectComplete : " + server + ":" + port );
			}
			catch( Exception e )
			{
				Debug.LogError( "ConnectComplete Exception : " + e.Message );
				Shutdown( connect_socket );
				if( socket == connect_socket )
					socket = null;
			}
			
			wait_connect = false;
		}

		private void StartReceive( Socket read_socket )
		{
			// Reads into the free space after any bytes carried over from earlier receives.
			read_socket.BeginReceive( recv_buffer.buffer , recv_buffer.offset , recv_buffer.capacity - recv_buffer.offset , SocketFlags.None , new AsyncCallback( ReceiveComplete ) , read_socket );
		}
		
		private void ReceiveComplete( IAsyncResult ar )
		{
			Socket read_socket = (Socket)ar.AsyncState;
			try
			{
				// a socket that is no longer the current connection is ignored
				if( read_socket != socket )
					return;

				// check socket alive
				if( read_socket.Connected == false )
				{
					// Reset By Peer
					Shutdown( read_socket );
					SetDisconnect( true );
					return;
				}

				// receive
				int received_size = read_socket.EndReceive( ar );
				
				// Connection Close
				if( received_size == 0 )
				{
					// 끊어주고.
					Shutdown( read_socket );
					// step을 Disconnect 전으로 변경한다.
					SetDisconnect( true );
					
					Debug.LogError( step );
					
					return;
				}
				
				// compact uint16 size packing 패킷
				int offset = 0;
				// Parsing starts at the buffer front and covers both the carried-over bytes and
				// the new ones.
				int size = recv_buffer.offset + received_size;
				while( size > 0 )
				{
					int packet_size = 0;
					// packet_size is the full length of the packet at offset, prefix included,
					// because offset advances by it; used is the count of prefix bytes.
					int used = TelteLor.Net.Util.ReadCompactU16( ref recv_buffer.buffer , 
															offset , 
															size , 
															ref packet_size );
					
					// used 0 means not even the length prefix has arrived; packet_size > size
					// means the body is incomplete; in both cases the bytes wait for the next
					// receive.
					if( used == 0 )
						break;
					else if( used > 0 && packet_size > size )
						break;
					
					ProcessSinglePacket( ref recv_buffer.buffer , offset , packet_size );
					
					offset += packet_size;
					size -= packet_size;
				}
				
				// 처리하지 못한 나머지 데이터를 버퍼 앞으로 옮긴다.
				if( offset > 0 && size > 0 )
				{
					// Example: 50 bytes on hand and 40 consumed; the trailing 10 move to index 0
					// and offset becomes 10.
					Buffer.BlockCopy( recv_buffer.buffer , offset , recv_buffer.buffer , 0 , size );
				}
				
				recv_buffer.offset = size;
				
				// expand recv_buffer
				if( recv_buffer.offset >= recv_buffer.capacity )
				{
					// Grows when the leftover bytes fill the whole buffer, so that BeginReceive
					// has room again; for example, a full buffer of 4096 becomes 8192 with the
					// data kept.
					byte[] new_buffer = new byte[recv_buffer.capacity*2];
					
					Buffer.BlockCopy( recv_buffer.buffer , 0 , new_buffer , 0 , recv_buffer.capacity );
					
					recv_buffer.capacity *= 2;
					recv_buffer.buffer = new_buffer;
				}
				
				// read start again
				StartReceive( read_socket );
			}
			catch( Exception e )
			{
				Debug.LogError( "ReceiveComplete Exception : " + e.Message );
				
				Shutdown( read_socket );
				
				// Any error here is treated as a plain disconnect, with no peer notice.
				SetDisconnect( false );
			}
			
		}

		/// <summary>
		/// Closes only a socket that is still connected and ignores errors; the caller is
		/// responsible for clearing the socket field.
		/// </summary>
		public void Shutdown( Socket delete_socket )
		{
			if( delete_socket == null )
				return;
			
			try
			{
				if( delete_socket.Connected == true )
				{
					delete_socket.Shutdown( System.Net.Sockets.SocketShutdown.Both );
					delete_socket.Close();
				}
			}
			catch( Exception ) {}
		}

		#endregion
		
		#region NetTask_Chat_SendMessage
		/// <summary>
		/// Silently drops the packet without a connected socket. Otherwise it queues the packet and
		/// starts a send unless one is already in flight.
		/// </summary>
		public void WritePacket( NetWritePacket packet )
		{
			if( socket == null )
				return;
			
			if( socket.Connected == false )
				return;
			
			lock( pending_list )
			{
				pending_list.Add( packet );

				// 전송을 시작한다.
				if( sending == true )
					return;

				StartWrite( socket );
			}
		}
		
		/// <summary>
		/// Concatenates all queued packets into one buffer for a single BeginSend. The lock is
		/// re-entrant, so being called from WritePacket or WriteComplete while they hold it is
		/// allowed.
		/// </summary>
		public void StartWrite( Socket write_socket )
		{
			if( write_socket.Connected == false )
				return;

			lock( pending_list )
			{
				sending = true;
				
				try
				{
					// 보낼 리스트에서 뽑아실행
					List<byte> param_list = new List<byte>();
					foreach( NetWritePacket pending_packet in pending_list)
					{
						pending_packet.AppendPacketData( ref param_list );
					}
					pending_list.Clear();
					
					// 송신 버퍼에 쌓인 패킷들 전송
					byte[] send_buffer = param_list.ToArray();
					write_socket.BeginSend( send_buffer , 0 , send_buffer.Length , SocketFlags.None , new AsyncCallback(WriteComplete) , write_socket );
				}
				catch( Exception e )
				{
					Debug.LogError( "StartWrite Exception : " + e.Message );
					Shutdown( write_socket );
					
					SetDisconnect( false );
					sending = false;
				}
			}
		}
			
		public void WriteComplete( IAsyncResult ar )
		{
			Socket connect_socket = (Socket)ar.AsyncState;
			lock( pending_list )
			{
				sending = false;
				// Packets queued while this send was in flight are sent as the next batch.
				connect_socket.EndSend( ar );

				// 대기 중인 패킷 처리중
				if( connect_socket.Connected == true && 
				    pending_list.Count > 0 )
				{
					StartWrite( connect_socket );
				}
			}
		}		
		#endregion
		
		#region Chatting UI -> Server
		public void SendChatMessage( string message )
		{
			// Chat input is dropped unless certified and not switching channels.
			if( step != Step.InChannel )
				return;

			NetWritePacket writePacket = new NetWritePacket( 129 );
			JsonDic json = new JsonDic();
			json.Add( "type" , "chat_req" );
			json.Add( "sub_type" , "local_chat" );
			json.Add( "msg" , message );
			
			writePacket.WriteString( json.ConvertToString() );
			WritePacket( writePacket );
		}
		#endregion
	}
}
