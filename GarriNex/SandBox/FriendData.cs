/*
 * Holds the player's friend counters and friend account lists, and indexes in-game friends by the
 * last map they reached. FriendData's count setters bump revision on each write, and its list
 * getters hand out the live lists. FriendMapClearData.Refresh reads IngameFriendList from the
 * sandbox user info and resolves each account to a player character and an app friend. It then
 * files that friend under their last normal and last train map ids, marking those ahead of the
 * player's own furthest clear.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using GarriNex.SNS;

namespace GarriNex.SandBox
{
	public class FriendData : BoxedObject
	{
		TelteLor.sec_int _max_friend_count = 0;
		TelteLor.sec_int _new_invitation_count = 0;

		FriendAccountList _recommend_friend_list = new FriendAccountList();
		FriendAccountList _inviter_friend_list = new FriendAccountList();
		FriendAccountList _invited_friend_list = new FriendAccountList();
		FriendAccountList _ingame_friend_list = new FriendAccountList();
		
		/// <summary>
		/// Counters go to zero and each list is emptied in place, so list references already handed
		/// out by the getters stay the same objects.
		/// </summary>
		public void Clear()
		{
			_max_friend_count = 0;
			_new_invitation_count = 0;
			_recommend_friend_list.Clear();
			_inviter_friend_list.Clear();
			_invited_friend_list.Clear();
			_ingame_friend_list.Clear();
		}

		public int MaxFriendCount
		{
			get { return _max_friend_count; }
			// Revision is incremented on every write, even when the new value equals the old one.
			set
			{
				_max_friend_count = value;
				revision++;
			}
		}

		public int NewInvitationCount
		{
			get { return _new_invitation_count; }
			set
			{
				_new_invitation_count = value;
				revision++;
			}
		}

		/// <summary>
		/// These getters return the stored list instances, so callers edit them directly and such
		/// edits do not change revision.
		/// </summary>
		public FriendAccountList RecommendFriendList
		{
			get { return _recommend_friend_list; }
		}

		public FriendAccountList InviterFriendList
		{
			get { return _inviter_friend_list; }
		}

		public FriendAccountList InvitedFriendList
		{
			get { return _invited_friend_list; }
		}

		public FriendAccountList IngameFriendList
		{
			get { return _ingame_friend_list; }
		}
	}

	///DS_SANDBOX:フレンドのクリアデータ更新
	public class FriendMapClearData : Dictionary<int, List<GarriNex.SNS.SNSFriend>>
	{
		/// <summary>
		/// 自分より始めてプレイしていて先に進んでいる友達のリスト
		/// マップ選択画面で表記する用
		/// </summary>
		public List<GarriNex.SNS.SNSFriend> advanced_friends_normal = new List<GarriNex.SNS.SNSFriend>();
		public List<GarriNex.SNS.SNSFriend> advanced_friends_train = new List<GarriNex.SNS.SNSFriend>();

		/// <summary>
		/// Rebuilds the map-id-to-friends index from scratch, and normal and train map ids share
		/// this one dictionary as keys.
		/// </summary>
		public void Refresh()
		{
			Clear();

			FriendAccountList friend_account_list = GarriNexSandBox.instance.GetGameUserInfo().Friend.IngameFriendList;
			Debug.Log( "ingame friend count: " + friend_account_list.data.Count );

			UserFieldBattleCleared.ClearedInfo normal_max_cleared = null;
			UserFieldBattleCleared.ClearedInfo train_max_cleared = null;
			// If either out value comes back null, every friend placed in that mode counts as
			// advanced.
			UserFieldBattleCleared.instance.GetMyMaxClearedInfo(out normal_max_cleared, out train_max_cleared);
			
			// 情報更新
			advanced_friends_normal.Clear();
			advanced_friends_train.Clear();
			foreach(var friend_account_info in friend_account_list.data.Values)
			{
				PlayerCharacter player_character = Friends.instance.GetPlayerCharacterByAccountId( friend_account_info.account_id );
				if( player_character.LastMapRefIdNormal != 0 )
				{
					List<GarriNex.SNS.SNSFriend> friends = null;
					// The list for a map id is added before the app-friend lookup, so a map can
					// keep an empty list when no app friend is found.
					if(TryGetValue( player_character.LastMapRefIdNormal, out friends ) == false)
					{
						friends = new List<GarriNex.SNS.SNSFriend>();
						Add( player_character.LastMapRefIdNormal, friends );
					}
					
					SNSFriend sns_friend = SNSFriends.GetAppFriend( player_character.AccountId );
					if(sns_friend != null)
					{
						friends.Add(sns_friend);

						//　自分より始めてから順調に進んでいる友達
						if( normal_max_cleared == null
							|| ( normal_max_cleared != null && player_character.LastMapRefIdNormal > normal_max_cleared.map_ref_id ) )
						{
							// Only a strictly greater map id counts: with my normal max cleared at
							// 105, a friend last on 110 is added, while one on 105 is not.
							advanced_friends_normal.Add(sns_friend);
						}
					}
				}
				// Train progress follows the same steps, compared against the train max cleared
				// entry instead.
				if( player_character.LastMapRefIdTrain != 0 )
				{
					List<GarriNex.SNS.SNSFriend> friends = null;
					if(TryGetValue( player_character.LastMapRefIdTrain, out friends ) == false)
					{
						friends = new List<GarriNex.SNS.SNSFriend>();
						Add( player_character.LastMapRefIdTrain, friends );
					}
					
					SNSFriend sns_friend = SNSFriends.GetAppFriend( player_character.AccountId );
					if(sns_friend != null)
					{
						friends.Add(sns_friend);

						if( train_max_cleared != null )
						{
							Debug.Log( sns_friend.GetNickname() + " my : " + train_max_cleared.map_ref_id + " f : " + player_character.LastMapRefIdTrain );
						}
						//　自分より始めてから順調に進んでいる友達
						if( train_max_cleared == null
						    || ( train_max_cleared != null && player_character.LastMapRefIdTrain > train_max_cleared.map_ref_id ) )
						{
							advanced_friends_train.Add(sns_friend);
						}
					}
				}
			}
		}
	}
}
