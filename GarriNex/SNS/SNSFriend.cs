/*
 * Presents a Kakao or a Facebook friend through one set of getters and keeps static friend lists.
 * Each getter branches on type: Kakao values are read live from the wrapped KakaoFriends.Friend,
 * and Facebook values come from fields parsed once from JSON. SNSFriends rebuilds its lists from
 * KakaoFriends.Instance. App friends go into a list and into a dictionary keyed by userid, and the
 * rest go into a second list.
 */
using UnityEngine;
using System.Collections.Generic;

namespace GarriNex.SNS
{
	public class SNSFriend{

		public SNSFriendType type;	// 0: Kakao, 1: Facebook

		public KakaoFriends.Friend kakao_friend;

		// FB -------------------------------------------
		private string facebook_id;
		/// <summary>
		/// Set only through SetMemberNo, so a Facebook friend's account ID stays null until then.
		/// </summary>
		private string member_no;

		// common ---------------------------------------
		private string nickname;
		private string image_url;
		private string image_file_path;
		

		//==================================================
		public SNSFriend( KakaoFriends.Friend f ){
			Setup_Kakao( f );
		}

		public SNSFriend( TelteLor.MiniJSON.JsonDic dic_data ){
			Setup_Facebook( dic_data );
		}

		public void Setup_Kakao( KakaoFriends.Friend f ){
			kakao_friend = f;
			type = SNSFriendType.Kakao;
		}

		public void Setup_Facebook( TelteLor.MiniJSON.JsonDic dic_data ){
			type = SNSFriendType.Facebook;

			facebook_id = dic_data.GetString( "id" );
			nickname = dic_data.GetString( "name" );
			TelteLor.MiniJSON.JsonDic dic_picture = dic_data.GetDic( "picture" );
			// Without a picture entry, image_url and image_file_path stay null. The file name is
			// "fb_" plus a hash of the URL, so the same URL always maps to the same file name.
			if( dic_picture != null ){
				TelteLor.MiniJSON.JsonDic dic_picture_data = dic_picture.GetDic( "data" );
				image_url = dic_picture_data.GetString( "url" );
				image_file_path = "fb_" + TelteLor.EncryptUtil.ComputeHash( image_url );
			}
		}

		public void SetMemberNo( string no ){
			member_no = no;
		}

		//==================================================
		public SNSFriendType GetFriendType(){
			return type;
		}

		public string GetAccountID(){
			if( type == SNSFriendType.Kakao ){
				return kakao_friend.userid;
			}else{
				return member_no;
			}
		}

		public string GetFacebookId(){
			return facebook_id;
		}

		public string GetNickname(){
			if( type == SNSFriendType.Kakao ){
				return kakao_friend.nickname;
			}else{
				return nickname;
			}
		}

		public string GetProfileImageUrl(){
			if( type == SNSFriendType.Kakao ){
				return kakao_friend.profileImageUrl;
			}else{
				return image_url;
			}
		}

		public string GetProfileImageFilePath(){
			if( type == SNSFriendType.Kakao ){
				return kakao_friend.profileImageFilePath;
			}else{
				return image_file_path;
			}
		}

		/// <summary>
		/// Facebook friends never report a message block.
		/// </summary>
		public bool IsMessageBlocked(){
			if( type == SNSFriendType.Kakao ){
				return kakao_friend.messageBlocked;
			}else{
				return false;
			}
		}
	}

	public class SNSFriends{

		public static List<SNSFriend> friends_install = new List<SNSFriend>();
		public static List<SNSFriend> friends_not_install = new List<SNSFriend>();
		public static Dictionary<string, SNSFriend> dic_friends_install = new Dictionary<string, SNSFriend>();

		//==================================================
		public static SNSFriend GetAppFriend( string member_id ){
			// Returns null for an unknown id; only app friends added by SetupKakaoFriends are
			// found here.
			SNSFriend f;
			if( !dic_friends_install.TryGetValue( member_id, out f ) )
				return null;
			return f;
		}

		//==================================================
		public static void SetupKakaoFriends(){
			// All three collections are cleared first, so a repeat call rebuilds them instead of
			// appending; Dictionary.Add still throws if appFriends holds the same userid twice.
			friends_install.Clear();
			friends_not_install.Clear();
			dic_friends_install.Clear();
			
			foreach( KakaoFriends.Friend f in KakaoFriends.Instance.appFriends ){
				SNSFriend sns_f = new SNSFriend( f );
				
				friends_install.Add( sns_f );
				dic_friends_install.Add( f.userid, sns_f );
			}
			
			foreach( KakaoFriends.Friend f in KakaoFriends.Instance.friends ){
				friends_not_install.Add( new SNSFriend( f ) );
			}
		}
	}
}
