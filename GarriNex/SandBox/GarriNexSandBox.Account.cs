/*
 * Client-side request coroutines for account, user, character and item operations against the game
 * server. Most of them follow one pattern: build a request JsonDic, yield on SendReq with a fresh
 * response dictionary, apply a successful response to the cached _user or its current character,
 * then copy the response into the caller's result dictionary. The public wrappers start these
 * coroutines so a caller can yield on the returned Coroutine until result is filled. Login stores
 * identity, _ruid, server_addr and notice data in fields shared with the rest of the partial
 * class. Later requests assume that login and user loading have already populated _user,
 * VersionConfig and the current character.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Text;
using TelteLor;
using TelteLor.MiniJSON;

namespace GarriNex.SandBox
{
	public partial class GarriNexSandBox : MonoBehaviour
	{

		/// <summary>
		/// Starts the save-config coroutine on this MonoBehaviour and hands back its Coroutine, so
		/// the caller can yield on it and read result afterwards.
		/// </summary>
		public Coroutine SaveUserConfigReq(string config, JsonDic result)
		{
			return StartCoroutine( _SaveUserConfigReq(config, result) );
		}

		/// <summary>
		/// Same wrapper pattern as SaveUserConfigReq: result is only meaningful after the returned
		/// Coroutine completes.
		/// </summary>
		public Coroutine SaveUserTutorialReq(string tutorial_data, JsonDic result)
		{
			return StartCoroutine (_SaveUserTutorialReq (tutorial_data, result));
		}

		/// <summary>
		/// Starts the coupon request; coupon_type and coupon_id are forwarded unchanged to the
		/// coroutine.
		/// </summary>
		public Coroutine UseCouponReq(int coupon_type, string coupon_id, JsonDic result)
		{
			return StartCoroutine (_UseCouponReq (coupon_type, coupon_id, result));
		}

		/// <summary>
		/// Starts the app-review request and returns its Coroutine for yielding.
		/// </summary>
		public Coroutine ReviewAppReq(JsonDic result)
		{
			return StartCoroutine (_ReviewAppReq (result));
		}

	/// <summary>
	/// Sends the account type to query. On "ok" the account_list array goes to _user; result
	/// receives the server response whatever its outcome.
	/// </summary>
	private IEnumerator _LoadAllUserAccountReq (string account_type, JsonDic result)
	{
		JsonDic dic = new JsonDic();
		JsonDic dic_result = new JsonDic();

		dic.Add ("account_type_to_query", account_type);
		yield return SendReq ("load_all_user_account_req", dic, dic_result);

		if ("ok" == dic_result.GetString("result"))
		{
			List<object> account_list = dic_result.GetArray("account_list");
			// Add data to game_user
			_user.OnLoadAllUserAccount(account_list);
		}

		result.CopyFrom(dic_result);
	}

	/// <summary>
	/// Account id, type and hsp uid are stored in fields before the request is sent, so they
	/// persist even when login fails. The payload also carries the magic number, protocol version,
	/// local ref-data revision, language and ab code.
	/// </summary>
	private IEnumerator _LoginReq(string account_id, string account_type, string hsp_uid, int is_activated, JsonDic result)
	{
		Debug.Log("login req to server : " + BaseUri);
		_account_id = account_id;
		_account_type = account_type;
		_hsp_uid = hsp_uid;
		
		JsonDic dic = new JsonDic();
		JsonDic dic_result = new JsonDic();

		dic.Add("magic_num", _magic_num);
		dic.Add( "protocol_ver" , protocol_version );
		dic.Add( "refdata_rev" , RefData.GetInstance().GetCurrentRevision() );
		dic.Add( "hsp_uid" , hsp_uid );
		dic.Add( "is_activated" , is_activated );
		dic.Add("lang_code", TelteLor.UI.MultiLangTable.instance.GetLanguageCode());
		dic.Add("ab_code", AppControl.instance.get_adbrix_value());
		
		// Cleared before sending so that a response without ruid leaves _ruid empty rather than
		// holding the previous session's value.
		_ruid = string.Empty;
				
		yield return SendReq( "login_req", dic, dic_result );
		// CopyFrom runs before the ruid lookup, so result is filled even when the indexer throws
		// KeyNotFoundException for a missing ruid. A ruid that is present but not a string becomes
		// null through the as cast.
		try 
		{			
			result.CopyFrom(dic_result);
			_ruid = dic_result["ruid"] as string;
		} 
		catch (KeyNotFoundException e) 
		{
			Debug.Log(e);
			Debug.Log("there is no ruid field");
		}
		
		// A server_type of "review" flags the game user as a review user; any other value or a
		// missing key leaves the flag unchanged.
		if( 
			result.ContainsKey("server_type") && 
			"review" == result.GetString("server_type")
			)
		{
			instance.GetGameUserInfo().ReviewUser = true;
		}

		if( result.ContainsKey("notice_url") )
		{
			// The current language code is appended as a query parameter, so a notice_url of N
			// with language code "en" becomes N?lang=en.
			_notice_url = result.GetString("notice_url") + "?lang=" + TelteLor.UI.MultiLangTable.instance.GetLanguageCode();
			Debug.Log( "notice url : " + _notice_url );
		}

		if( result.ContainsKey("event_image_list") )
		{
			string image_list_str = result.GetString("event_image_list");
			Debug.Log( image_list_str );


			// event_image_list arrives as a JSON string inside the response and is parsed a second
			// time here. A non-array value gives null and is skipped, while the foreach cast
			// requires each element to be a JSON object.
			_image_list = Json.Deserialize(image_list_str) as List<object>;
			if( null != _image_list )
			{
				foreach(JsonDic image_dic in _image_list )
				{
					Debug.Log( "image_list : " + image_dic.ConvertToString() );
				}
			}
		}

		if( result.ContainsKey("notice_for_inspection") )
		{
			_notice_for_inspection = result.GetString("notice_for_inspection");
			Debug.Log( "notice_for_inspection : " + _notice_for_inspection );
		}

		// "sr" replaces server_addr, so requests after login go to the redirected address.
		if( result.ContainsKey("sr") )
		{
			server_addr = result.GetString("sr");
			Debug.LogWarning("server_addr redirected : " + server_addr );
		}

		// Content and version config are loaded before the result check, even on failure.
		// VersionConfig then drives the IsPatchApplied checks used by user loading and by energy
		// and RP charging.
		ContentConfig.OnLoadContentConfig(result.GetDic("content_config"));
		VersionConfig.LoadVersionConfig(result.GetDic("version_config"));

		if( "ok" != result.GetString("result") )
		{
			yield break;
		}

	}

		/// <summary>
		/// Sends an empty payload; the response is copied to result without touching local user
		/// state.
		/// </summary>
		private IEnumerator _WithdrawUserReq (JsonDic result)
		{
			JsonDic dic = new JsonDic ();
			JsonDic dic_result = new JsonDic ();

			yield return SendReq ("withdraw_user_req", dic, dic_result);

			if ("ok" == dic_result.GetString ("result"))
			{
			}

			result.CopyFrom (dic_result);
		}

		/// <summary>
		/// Repeats login_req through the lower-level _SendReq with a WebCallTextResult, so the
		/// reply arrives as text and is parsed here. It uses the stored _hsp_uid and a fixed
		/// is_activated of 1, and does not reset _ruid first.
		/// </summary>
		private IEnumerator _RetryGetRuid(string account_id, string account_type, JsonDic result)
		{
			JsonDic dic = new JsonDic();
			dic.Add("magic_num", _magic_num);
			dic.Add( "protocol_ver" , protocol_version );
			dic.Add( "hsp_uid" , _hsp_uid );
			dic.Add( "is_activated" , 1 );
			dic.Add( "refdata_rev" , RefData.GetInstance().GetCurrentRevision() );
			dic.Add("lang_code", TelteLor.UI.MultiLangTable.instance.GetLanguageCode());
			
			
			GarriNexSandBox.WebCallTextResult text_result = new GarriNexSandBox.WebCallTextResult();
			text_result.result_dic = result;
			// success is preset to false, so only a call that _SendReq marks successful is parsed
			// and copied into result.
			text_result.success = false;
			yield return StartCoroutine( _SendReq( "login_req", dic, text_result  ) );
			if( text_result.success )
			{
				JsonDic result_from_web = Json.Deserialize(text_result.data) as JsonDic;
				result.CopyFrom(result_from_web);
				
				try 
				{
					_ruid = result_from_web["ruid"] as string;
				} 
				catch (KeyNotFoundException e) 
				{
					Debug.Log(e);
					Debug.Log("there is no ruid field");
				}
			}
		}

	/// <summary>
	/// Sends the push token and platform. The response stays in dic_result and result is left
	/// untouched.
	/// </summary>
	private IEnumerator _RegisterPnsTokenReq(string _pns_token, string _platform, JsonDic result)
	{
		JsonDic dic = new JsonDic();
		JsonDic dic_result = new JsonDic();
		
		dic.Add("pns_token", _pns_token);
		dic.Add("platform", _platform);
		
		yield return SendReq( "register_pns_token_req", dic, dic_result );
	}

	/// <summary>
	/// On "ok" the server returns the user's game data under "_user_game", which is reloaded into
	/// _user before result is filled.
	/// </summary>
	private IEnumerator _SaveSnsInfoReq(string _sns_type, string _sns_uid, JsonDic result)
	{
		JsonDic dic = new JsonDic();
		JsonDic dic_result = new JsonDic();

		dic.Add("sns_type", _sns_type);
		dic.Add("sns_uid", _sns_uid);

		yield return SendReq( "save_sns_info_req", dic, dic_result );
		if( "ok" == dic_result.GetString("result") )
		{		
			// user game에 _user_game로 추가
			_user.OnLoadUser( dic_result.GetArray("_user_game") );
		}

		result.CopyFrom(dic_result);
	}

 	 	
	/// <summary>
	/// Applies the loaded sections without checking "result", in this order: user game, time
	/// service, event shop, optional shop-bought info, tutorial (only when the renewal_tutorial
	/// patch is applied), then the review flag.
	/// </summary>
	private IEnumerator _LoadUserReq(JsonDic result)
 	{
		JsonDic dic = new JsonDic();
		JsonDic dic_result = new JsonDic();

		yield return SendReq( "load_user_req", dic, dic_result );

		_user.OnLoadUser( dic_result.GetArray("_user_game") );

		_user.GetUserTimeService().Parse( dic_result.GetArray( "_user_time_service" ) );
			
		_user.GetUserEventShop().Parse( dic_result.GetArray("_user_event_shop") );

		// Shop-bought info is the only section here guarded by ContainsKey; the other arrays are
		// read directly.
		if( dic_result.ContainsKey( "_user_shop_bought_info" ) )
		{
			_user.GetUserShopBoughtInfo().Parse( dic_result.GetArray("_user_shop_bought_info") );	
		}

		if( VersionConfig.IsPatchApplied("renewal_tutorial") )
		{
			JsonDic json_user_tutorial =  dic_result.GetDic( "_user_tutorial" );
	
			// Tutorial data is kept as the raw string on _user and also parsed into the
			// game-function state; a null value leaves both unchanged.
			string tutorial_data = json_user_tutorial.GetString("tutorial_data");			
			if( null != tutorial_data )
			{
				_user.TutorialData = tutorial_data;
				_user.GetUserGameFunction().ParseData(tutorial_data);
			}
		}

		// Any non-empty review_data marks the app as reviewed: "" gives false, while any non-empty
		// string gives true.
		string app_review_data = dic_result.GetString("review_data");
		_user.UserAppReviewed = app_review_data.Length == 0 ? false : true;

		result.CopyFrom(dic_result);	
	
 	}


	/// <summary>
	/// Refreshes only the time-service section, parsing it without checking "result", then copies
	/// the response.
	/// </summary>
	private IEnumerator _LoadUserTimeServiceReq( JsonDic result )
	{
		JsonDic dic = new JsonDic();
		JsonDic dic_result = new JsonDic();
		
		yield return SendReq( "load_user_time_service_req", dic, dic_result );

		_user.GetUserTimeService().Parse( dic_result.GetArray( "_user_time_service" ) );

		result.CopyFrom( dic_result );
	}

 	
 	/// <summary>
 	/// The lobby response also carries the character list under "_pc", which is loaded into _user
 	/// before result is filled.
 	/// </summary>
 	private IEnumerator _EnterLobbyReq(JsonDic result)
 	{
		JsonDic dic = new JsonDic();
		JsonDic dic_result = new JsonDic();

		yield return SendReq( "enter_lobby_req" , dic , dic_result );

		Debug.Log("Enter LobbyReq------------------ Receve");

		// enter_lobby에서 pc도 내려준다
		_user.OnLoadPc( dic_result.GetArray( "_pc" ) );

 		result.CopyFrom(dic_result);	
 	}

 	/// <summary>
 	/// Chat data under "_chat" is handed to _user without a result check.
 	/// </summary>
 	private IEnumerator _EnterChatServerReq(JsonDic result)
	{
		JsonDic dic = new JsonDic();
		JsonDic dic_result = new JsonDic();

		yield return SendReq( "enter_chat_server_req" , dic , dic_result );

		_user.OnLoadChatData( dic_result.GetDic("_chat") );

		result.CopyFrom( dic_result );	
	}
 	
 	/// <summary>
 	/// class_type is sent as a byte under "class". On "ok" the user's cash is set from result_cash,
 	/// the first element of the returned "_pc" array is taken as the new character, and
 	/// achievements are updated.
 	/// </summary>
 	private IEnumerator _CreatePcReq(string char_name, byte class_type, JsonDic result)
 	{
		JsonDic dic = new JsonDic();
		JsonDic dic_result = new JsonDic();

		dic.Add( "char_name" , char_name );
		dic.Add( "class" , class_type );
		
		yield return SendReq( "create_pc_req" , dic , dic_result );

		if ("ok" == dic_result.GetString("result"))
		{
			List<object> created_pc_array = dic_result.GetArray("_pc");
			JsonDic result_cash = dic_result.GetDic("result_cash");

			_user.Cash = result_cash.GetLong("cash");
			_user.OnCreatePc((JsonDic)created_pc_array[0]);
			_user.OnUpdateUserAchievement(dic_result.GetArray("_user_achievement"));
		}

		result.CopyFrom(dic_result);	
 	}

	/// <summary>
	/// The character, its inventory and the rename item are checked locally before anything is
	/// sent. Each early exit leaves result untouched, so a caller sees no "result" key.
	/// </summary>
	private IEnumerator _RenamePcReq (string char_name, long item_uid, JsonDic result)
	{
		JsonDic dic = new JsonDic ();
		JsonDic dic_result = new JsonDic ();

		PlayerCharacter _pc = _user.GetCurCharacter ();
		if (_pc == null)
		{
			Debug.LogError ("_pc is null");
			yield break;
		}

		PcInventory _inv = _pc.GetInventory ();
		if (_inv == null)
		{
			Debug.LogError ("_inv is null");
			yield break;
		}

		GameItem rename_item = _inv.FindItemByUid (item_uid);
		if (rename_item == null)
		{
			Debug.LogError ("rename_item is null");
			yield break;
		}

		dic.Add ("char_name", char_name);
		dic.Add ("item_uid", item_uid);

		yield return SendReq ( "rename_pc_req", dic, dic_result);

		if ("ok" == dic_result.GetString ("result"))
		{
			_pc.Name = char_name;
			// Consumes one rename item after the server accepts the name. With Count 2 it drops to
			// 1 and the inventory revision is bumped; with Count 1 it drops to 0 and the item is
			// erased instead.
			rename_item.Count--;
			if (rename_item.Count == 0)
			{
				_pc.GetInventory ().EraseItem (rename_item);
			}
			else {
				_pc.GetInventory ().revision++;
			}
		}

		result.CopyFrom (dic_result);
	}

 	/// <summary>
 	/// Incremental reference-data sync. The saved header's total revision is sent, and per-table
 	/// revisions are compared so that only changed tables are downloaded.
 	/// </summary>
 	private IEnumerator _LoadRefDataReq(JsonDic result, SetProgressHandle progress_text, bool is_slim_data, bool is_dic_data)
 	{
		// Header layout used here: "total" holds the overall revision and "tables" maps table name
		// to revision. An unreadable header sends -1 and discards the saved table map; no saved
		// header sends 0.
		JsonDic saved_ref_data_header = RefData.GetInstance().GetRefDataHeader();		
		JsonDic saved_ref_tables = null;
		
		int ref_data_revision = 0;

		if( null != saved_ref_data_header )
		{
			try 
			{
				ref_data_revision = saved_ref_data_header.GetInt("total");
				saved_ref_tables = saved_ref_data_header.GetDic("tables");
				Debug.Log("ref_data_revision : " + ref_data_revision );
			} 
			catch( Exception e ) 
			{
				ref_data_revision = -1;
				saved_ref_tables = null;
				saved_ref_data_header = null;
				Debug.Log( "invalid ref_data_header : " + e.Message );
			}			
		}
 
		JsonDic dic = new JsonDic();
		JsonDic dic_result = new JsonDic();

		dic.Add( "current_revision" , ref_data_revision );

		yield return SendReq( "load_ref_data_req", dic, dic_result );
		// "same_revision" writes only result = "ok" and returns; local tables and the saved header
		// stay as they are.
		if( "same_revision" == dic_result.GetString("result") )
		{
			Debug.Log("ref data same_revision");
			result.Add("result", "ok");
			yield break;
		}

		// A response without "tables" exits without filling result.
		JsonDic tables = dic_result.GetDic("tables");
		if( null == tables )
		{
			Debug.Log("table is null");
			yield break;
		}

		if(Application.isEditor)
		{
			Debug.Log("tables - " + tables.ConvertToString());
		}


		// Waits for the end of the frame before reporting progress through the handler.
		if( null != progress_text )
		{
			yield return new WaitForEndOfFrame();
			progress_text("Loading RefData...");
		}

		// The header is copied from the full response now, but it is saved only after every table
		// has been processed, so a load stopped midway keeps the previous header.
		JsonDic ref_data_header = new JsonDic();
		ref_data_header.CopyFrom(dic_result);
	
		foreach(KeyValuePair<string, object> v in tables )
		{
			JsonDic req_tableinfo = new JsonDic();

			// Example: saved item=3 and server item=4 sends current_revision 3 and fetches the
			// table, while server item=3 skips it. With no saved map, current_revision is 0, and a
			// lookup that throws gives -1.
			int server_revision = Convert.ToInt32(v.Value);
			int current_revision = 0;

			try 
			{
				if( null != saved_ref_tables)
				{
					current_revision = saved_ref_tables.GetInt(v.Key);
				}
			}
			catch (Exception e) 
			{
				Debug.LogError("Exception in _LoadRefDataReq : " + e.Message );
				current_revision = -1;
			}
			if( current_revision != server_revision )
			{
				req_tableinfo.Add( "table_name" , v.Key );
				req_tableinfo.Add( "current_revision" , current_revision );
				// The WebCallTextResult is disposed after each table. is_slim_data selects the
				// slim or full message id, and the parsed data goes into RefData while the raw
				// text is written out under the table name.
				using (WebCallTextResult table_result = new WebCallTextResult())
				{
					string message_id = is_slim_data ? "load_ref_table_data_slim_req" : "load_ref_table_data_req";
					table_result.result_dic = new JsonDic();
					yield return SendReq( message_id , req_tableinfo, table_result );

					RefData.GetInstance().AddRefTableData(v.Key, table_result.data, is_slim_data, is_dic_data);
					RefData.GetInstance().WriteText(v.Key, table_result.raw_data);
				}
			}
		}

			// Cross-table links are built only after all changed tables are in, and then the new
			// header is stored.
			RefData.GetInstance().PostLinkDatas();

			// ref_data_header 저장
			RefData.GetInstance().SetRefDataHeader(ref_data_header);

 		result.CopyFrom(dic_result);	
 	}
 	
 	/// <summary>
 	/// Sends the current character uid and tutorial step; local state is not changed on success.
 	/// </summary>
 	private IEnumerator _SaveUserReq(JsonDic result)
 	{
		JsonDic dic = new JsonDic();
		JsonDic dic_result = new JsonDic();

		dic.Add( "current_pc_uid", _user.CurrentPcUid );
		dic.Add( "tutorial_step" , _user.TutorialStep );

		yield return SendReq( "save_user_req" , dic , dic_result );

		if ("ok" == dic_result.GetString("result"))
		{

		}
		
		result.CopyFrom(dic_result);	
 	}
 	
 	/// <summary>
 	/// "not yet" carries charge_result as well, so both it and "ok" apply the server's energy value
 	/// and last-charged time.
 	/// </summary>
 	private IEnumerator _ChargeEnergyReq(JsonDic result)
 	{
		JsonDic dic = new JsonDic();
		JsonDic dic_result = new JsonDic();
		
		PlayerCharacter _pc = _user.GetCurCharacter();
		if (_pc == null)
		{
			Debug.Log("charge_energy_req : cur character is null");
 			yield break;
		}
		
		dic.Add( "pc_uid" , _pc.PcUid );
		
		yield return SendReq( "charge_energy_req" , dic , dic_result );

		if ("ok" == dic_result.GetString("result") ||
				"not yet" == dic_result.GetString("result"))
		{
			JsonDic charge_result = dic_result.GetDic("charge_result");
			_pc.Energy = charge_result.GetInt("energy");
			_pc.LastEnergyChargedTime = DateTime.Parse(charge_result.GetString("last_energy_charged_time"));
			if (VersionConfig.IsPatchApplied("sync_server_time"))
			{
				// The offset is server time minus local UTC. A server time of 12:00:05 against a
				// local 12:00:00 gives +5 seconds.
				_user.DiffServerTime = DateTime.Parse(charge_result.GetString("server_time")) - DateTime.UtcNow;
			}

			Debug.Log("last_energy_charged_time : " + charge_result.GetString("last_energy_charged_time"));
		}

		result.CopyFrom(dic_result);	
 	}


 	/// <summary>
 	/// Same flow as energy charging, applied to RP and its last-charged time.
 	/// </summary>
 	private IEnumerator _ChargeRpReq(JsonDic result)
 	{
		JsonDic dic = new JsonDic();
		JsonDic dic_result = new JsonDic();
		
		PlayerCharacter _pc = _user.GetCurCharacter();
		if (_pc == null)
		{
			Debug.Log("charge_rp_req : cur character is null");
			yield break;
		}
		
		dic.Add( "pc_uid" , _pc.PcUid );
		
		yield return SendReq( "charge_rp_req" , dic , dic_result );

		if ("ok" == dic_result.GetString("result") ||
				"not yet" == dic_result.GetString("result"))
		{
			JsonDic charge_result = dic_result.GetDic("charge_result");
			_pc.Rp = charge_result.GetInt("rp");
			_pc.LastRpChargedTime = DateTime.Parse(charge_result.GetString("last_rp_charged_time"));
			if (VersionConfig.IsPatchApplied("sync_server_time"))
			{
				_user.DiffServerTime = DateTime.Parse(charge_result.GetString("server_time")) - DateTime.UtcNow;
			}
			Debug.Log("last_rp_charged_time : " + charge_result.GetString("last_rp_charged_time"));
		}

		result.CopyFrom(dic_result);	
 	}

 	/// <summary>
 	/// Requires _user only, not a current character. A "created" result is treated like "ok" and
 	/// loads the storage and item arrays.
 	/// </summary>
 	private IEnumerator _LoadUserStorageReq(JsonDic result)
 	{
		JsonDic dic = new JsonDic();
		JsonDic dic_result = new JsonDic();
		
		if (_user == null)
		{
			Debug.Log("load_user_storage_req : cur user is null");
			yield break;
		}
		
		dic.Add( "user_uid" , _user.UserUid );
		
		yield return SendReq( "load_user_storage_req" , dic , dic_result );
		if ("ok" == dic_result.GetString("result") ||
				"created" == dic_result.GetString("result"))
		{
			List<object> inventory = dic_result.GetArray("_user_storage");
			List<object> items = dic_result.GetArray("_items");
			_user.OnLoadUserStorage(inventory, items);
		}

		result.CopyFrom(dic_result);	
 	}
 	
 	/// <summary>
 	/// Sends the current character and item uid; on "ok" _user moves the item into storage locally.
 	/// </summary>
 	private IEnumerator _StoreItemReq(long item_uid, JsonDic result)
 	{
		JsonDic dic = new JsonDic();
		JsonDic dic_result = new JsonDic();
		
		PlayerCharacter _pc = _user.GetCurCharacter();
		if (_pc == null)
		{
			Debug.Log("equip_item_req : cur character is null");
			yield break;
		}
		
		dic.Add( "pc_uid" , _pc.PcUid );
		dic.Add( "item_uid" , item_uid );
		
		yield return SendReq( "store_item_req" , dic , dic_result );
		if ("ok" == dic_result.GetString("result"))
		{
			_user.OnStoreItem(item_uid);
		}

		result.CopyFrom(dic_result);	
 	}
 	
 	/// <summary>
 	/// Reverse of storing: on "ok" _user moves the item back out of storage.
 	/// </summary>
 	private IEnumerator _WithdrawItemReq(long item_uid, JsonDic result)
 	{
		JsonDic dic = new JsonDic();
		JsonDic dic_result = new JsonDic();
		
		PlayerCharacter _pc = _user.GetCurCharacter();
		if (_pc == null)
		{
			Debug.Log("equip_item_req : cur character is null");
			yield break;
		}
		
		dic.Add("pc_uid", _pc.PcUid);
		dic.Add("item_uid", item_uid);
		
		yield return SendReq("withdraw_item_req", dic, dic_result);
		if ("ok" == dic_result.GetString("result"))
		{
			_user.OnWithdrawItem(item_uid);
		}

		result.CopyFrom(dic_result);	
 	}
 	
 	/// <summary>
 	/// "created" counts as success, as with storage, and the inventory and item arrays are loaded
 	/// into the current character.
 	/// </summary>
 	private IEnumerator _LoadPcInventoryReq(JsonDic result)
 	{
		JsonDic dic = new JsonDic();
		JsonDic dic_result = new JsonDic();
		
		PlayerCharacter _pc = _user.GetCurCharacter();
		if (_pc == null)
		{
			Debug.Log("load_pc_inventory_req : cur character is null");
			yield break;
		}
		
		dic.Add( "pc_uid" , _pc.PcUid );
		
		yield return SendReq( "load_pc_inventory_req" , dic , dic_result );
		if( "ok" == dic_result.GetString("result") ||
		    "created" == dic_result.GetString("result"))
		{
			List<object> inventory = dic_result.GetArray("_pc_inventory");
			List<object> items = dic_result.GetArray("_items");
			_pc.OnLoadInventory(inventory, items);
		}

		result.CopyFrom(dic_result);	
 	}
 	
 	/// <summary>
 	/// storage_type 1 removes the item from the character and 2 from the user storage. Any other
 	/// value is still sent to the server, but no local change follows.
 	/// </summary>
 	private IEnumerator _BreakItemReq(int storage_type, long item_uid, JsonDic result)
 	{
		JsonDic dic = new JsonDic();
		JsonDic dic_result = new JsonDic();
		
		PlayerCharacter _pc = _user.GetCurCharacter();
		if (_pc == null)
		{
			Debug.Log("break_item_req : cur character is null");
			yield break;
		}
		
		dic.Add( "pc_uid" , _pc.PcUid );
		dic.Add( "storage_type" , storage_type );
		dic.Add( "item_uid" , item_uid );
		
		yield return SendReq( "break_item_req" , dic , dic_result );
		if ("ok" == dic_result.GetString("result"))
		{
			if (storage_type == 1)
			{
				_pc.OnBreakItem(item_uid);
			}
			else if (storage_type == 2)
			{
				_user.OnBreakItem(item_uid);
			}
		}

		result.CopyFrom(dic_result);	
 	}
 	
 	/// <summary>
 	/// The message id is "load_pc_equipslot_req". "ok" and "created" both load the slot and item
 	/// arrays into the character.
 	/// </summary>
 	private IEnumerator _LoadPcEquipSlotReq(JsonDic result)
 	{
		JsonDic dic = new JsonDic();
		JsonDic dic_result = new JsonDic();
		
		PlayerCharacter _pc = _user.GetCurCharacter();
		if (_pc == null)
		{
			Debug.Log("load_pc_equip_slot_req : cur character is null");
			yield break;
		}
		
		dic.Add( "pc_uid" , _pc.PcUid );
		
		yield return SendReq( "load_pc_equipslot_req" , dic , dic_result );
		if ("ok" == dic_result.GetString("result") ||
				"created" == dic_result.GetString("result"))
		{
			List<object> equipslot = dic_result.GetArray("_pc_equipslot");
			List<object> items = dic_result.GetArray("_items");
			_pc.OnLoadEquipSlot(equipslot, items);
		}

		result.CopyFrom(dic_result);	
 	}
 	
 	/// <summary>
 	/// The item is looked up in the inventory before sending, so the analytics event can be built
 	/// from gi after OnEquipItem has moved it.
 	/// </summary>
 	private IEnumerator _EquipItemReq(long item_uid, JsonDic result)
 	{
		JsonDic dic = new JsonDic();
		JsonDic dic_result = new JsonDic();
		
		PlayerCharacter _pc = _user.GetCurCharacter();
		if (_pc == null)
		{
			Debug.Log("equip_item_req : cur character is null");
			yield break;
		}

		GameItem gi = _user.GetCurCharacter().GetInventory().FindItemByUid(item_uid);
		if (gi == null)
		{
			Debug.LogError("gi is null!!");
			yield break;
		}
		
		dic.Add( "pc_uid" , _pc.PcUid );
		dic.Add( "item_uid" , item_uid );
		
		yield return SendReq( "equip_item_req" , dic , dic_result );
		if ("ok" == dic_result.GetString("result"))
		{
			_pc.OnEquipItem(item_uid);

			EventDesc event_desc = EventDescBuilder_Inventory.Equip(gi);
			UserDataAnalyzer.GetInstance().LogEvent(_user, event_desc);
		}

		result.CopyFrom(dic_result);	
 	}
 	
 	/// <summary>
 	/// The item is captured by slot before the request, because OnUnequipItem changes the slot and
 	/// the unequip event still needs the item.
 	/// </summary>
 	private IEnumerator _UnequipItemReq(short slot_id, JsonDic result)
 	{
		JsonDic dic = new JsonDic();
		JsonDic dic_result = new JsonDic();
		
		PlayerCharacter _pc = _user.GetCurCharacter();
		if (_pc == null)
		{
			Debug.Log("unequip_item_req : cur character is null");
			yield break;
		}

		GameItem gi = _pc.GetEquips().FindItemBySlotId(slot_id);
		if (gi == null)
		{
			Debug.LogError("gi is null!!");
			yield break;
		}
		
		dic.Add( "pc_uid" , _pc.PcUid );
		dic.Add( "slot_id" , slot_id );
		
		yield return SendReq( "unequip_item_req" , dic , dic_result );
		if ("ok" == dic_result.GetString("result"))
		{
			_pc.OnUnequipItem(slot_id);

			EventDesc event_desc = EventDescBuilder_Inventory.Unequip(gi);
			UserDataAnalyzer.GetInstance().LogEvent(_user, event_desc);
		}

		result.CopyFrom(dic_result);	
 	}
	}
 }
