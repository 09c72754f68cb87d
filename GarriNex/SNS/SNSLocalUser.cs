/*
 * Keeps the local player's profile in static fields. ID, nickname and message blocking are chosen
 * on each call by AppControl.IsGlobalVersion: the global build reads the stored Facebook values,
 * and the other build reads KakaoLocalUser. The profile image URL and file path come from
 * whichever Setup method ran last, and either one marks the user valid.
 */
using UnityEngine;

namespace GarriNex.SNS
{
	public class SNSLocalUser{

		private static string facebook_id = null;
		private static string facebook_name;
		private static string profile_image_url;
		private static string profile_image_file_path;
		private static bool is_valid;

		//==================================================
		public static void Clear(){
			// Resets ID, name and validity but leaves the image URL and file path from the last
			// setup.
			facebook_id = string.Empty;
			facebook_name = string.Empty;
			is_valid = false;
		}

		public static void Setup_Facebook( TelteLor.MiniJSON.JsonDic data ){
			facebook_id = data.GetString( "id" );
			facebook_name = data.GetString( "name" );

			TelteLor.MiniJSON.JsonDic dic_picture = data.GetDic( "picture" );
			TelteLor.MiniJSON.JsonDic dic_data = dic_picture.GetDic( "data" );
			profile_image_url = dic_data.GetString( "url" );
			// Both setups build the file name as "pi_" plus the account ID, e.g. ID 123 gives
			// "pi_123".
			profile_image_file_path = "pi_" + facebook_id;

			is_valid = true;
		}

		public static void Setup_Kakao(){
			profile_image_url = KakaoLocalUser.Instance.profileImageUrl;
			profile_image_file_path = "pi_" + KakaoLocalUser.Instance.userId;
			
			is_valid = true;
		}
		
		//==================================================
		public static bool IsValid(){
			return is_valid;
		}

		public static string GetID(){
			if( AppControl.instance.IsGlobalVersion() )
				return facebook_id;
			else
				return 	KakaoLocalUser.Instance.userId;
		}

		public static string GetNickname(){
			if( AppControl.instance.IsGlobalVersion() )
				return facebook_name;
			else
				return KakaoLocalUser.Instance.nickName;
		}

		public static string GetProfileImageUrl(){
			return profile_image_url;
		}
		
		public static string GetProfileImageFilePath(){
			return profile_image_file_path;
		}

		public static bool IsMessageBlocked(){
			if( AppControl.instance.IsGlobalVersion() )
				return false;
			else
				return KakaoLocalUser.Instance.messageBlocked;
		}
	}
}
