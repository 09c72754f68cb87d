/*
 * Shows one friend's character as a selectable row in a scrolling list, with portrait, name,
 * level, friendship point reward and a cooldown. Setup fills the row from a character and
 * guardian, looks up that friend's join-battle timer and decides whether the row is locked. Once a
 * second, Update re-checks the timer through RefreshData. That call refreshes the countdown text
 * and swaps grayscale and basic shaders only when the locked state changes. OnSelect toggles a
 * cancel button, which OnBtnCancel hides again.
 */
using UnityEngine;
using TelteLor;
using TelteLor.UI;
using GarriNex.SandBox;
using static GarriNex.SandBox.Friends;
using static GarriNex.SandBox.RefFriends;


using GarriNex.SNS;

namespace GarriNex.MainUI
{
	public class UI_Select_Friend_Item : ScrollBoardItem
	{
		public float item_height;
		
		public FrameBoard board;

		public MeshSprite friend_pc_icon;
		public MeshSprite friend_point_icon;
		public ButtonControl btn_cancel;
		
		public TextLabel friend_pc_level;
		
		public PictureControl account_picture;
		public MeshSprite account_picture_image;
		
		public TextLabel account_name;
		public TextLabel cool_time;
		public TextLabel txt_add_friend_point;
		
		public FrameBoard board_blind;

		/// <summary>
		/// Index 0 is the normal board texture and index 1 the selected one, so at least two
		/// entries are needed.
		/// </summary>
		public Texture[] board_texs;

		[HideInInspector] public PlayerCharacter pc_data = null; 
		public FriendGuardian pc_guardian = null;
		public string guardian_account_id;
		public string guardian_account_type;
		
		[HideInInspector] public RefFriends_Record ref_friend = null;
		
		[HideInInspector]
		public JoinBattleTime join_battle_time = null;
		
		/// <summary>
		/// Time.time at which Update next refreshes the countdown; Setup sets it one second ahead.
		/// </summary>
		private float next_update_time;
		
		/// <summary>
		/// Last locked state applied to the shaders. It starts false, so a row that is unlocked on
		/// its first check keeps whatever shaders it already had.
		/// </summary>
		private bool shader_locked = false;
		
		private bool is_selected = false;
		
		public void Awake()
		{
			board_blind.gameObject.SetActive(false);

			// The callback is bound by method name, so renaming OnBtnCancel breaks the button.
			btn_cancel.SetCallback(gameObject, "OnBtnCancel");
			btn_cancel.gameObject.SetActive(false);

			is_selected = false;
		}
		
		public override void OnSelected()
		{
			target_height = item_height;
			board.SetTexture(board_texs[1]);
		}
		
		public override void OnDeselected()
		{
			target_height = item_height;
			board.SetTexture(board_texs[0]);
		}
		
		/// <summary>
		/// Resets the height, the board texture and any alpha fade on the row.
		/// </summary>
		private void OnPool_Despawn()
		{
			target_height = item_height;
			board.SetTexture(board_texs[0]);
			
			RenderBase.EndAlphaFading(transform);
		}
		
		private void OnFadeEnd(bool is_fade_out)
		{
			if (is_fade_out == true)
			{
				gameObject.SetActive(false);
			}
		}
		
		/// <summary>
		/// Locked means a join-battle timer exists and has not completed; with no timer the row is
		/// unlocked.
		/// </summary>
		public bool IsLocked()
		{
			if (join_battle_time == null) return false;
			
			return !join_battle_time.IsCompleted();
		}
		
		/// <summary>
		/// An unselectable row is covered by the blind and its collider is disabled, so it ignores
		/// input.
		/// </summary>
		public void SetSelectAble(bool b)
		{
			board_blind.gameObject.SetActive(!b);
			col.enabled = b;
		}

		public void Setup(PlayerCharacter friend_pc, FriendGuardian fg)
		{
			pc_data = friend_pc;
			pc_guardian = fg;

			// Class is used 1-based here: Class 1 picks char_icons[0], so Class must be at least
			// 1.
			friend_pc_icon.SetTexture(UI_Select_Friend.instance.char_icons[friend_pc.Class - 1]);
			
			friend_pc_level.SetText(string.Format("LV.{0}", friend_pc.Level));
			
			join_battle_time = UserJoinBattleTime.instance.Find(friend_pc.AccountType, friend_pc.AccountId);

			ref_friend = RefFriends.GetInstance().GetRefData(1);
			
			// Without reference data for id 1, setup stops here, leaving the name, cooldown,
			// reward text and shaders untouched.
			if (ref_friend == null)
			{
				return;
			}

			// Outside the editor the app friend's profile is used when found. Otherwise the
			// character's own name is shown and the picture is hidden.
			if (Application.isEditor == false)
			{
				SNSFriend app_friend; 

				app_friend = SNSFriends.GetAppFriend(friend_pc.AccountId);

				if(app_friend != null)
				{
					account_picture_image.gameObject.SetActive(true);
					account_picture.Setup(app_friend.GetProfileImageUrl(), app_friend.GetProfileImageFilePath());
					account_name.SetText(app_friend.GetNickname());
				}
				else
				{
					account_name.SetText(pc_data.Name);
					account_picture_image.gameObject.SetActive(false);
				}
			}
			else
			{
				account_name.SetText("UnityEditor");
				guardian_account_type = "unityeditor";
			}

			cool_time.gameObject.SetActive(IsLocked());
			
			// The config value is a double truncated toward zero, so 5.9 shows as 5.
			int add_friend_point = (int)RefConfig.GetInstance().GetDouble("friendship_point_for_self");
			txt_add_friend_point.SetText(MultiLangTable.GetString("BATTLE_PARTY_FRIEND_POINT", add_friend_point.ToString()));
			
			// The reward text and the cooldown text are shown exclusively, one or the other
			// depending on the lock.
			txt_add_friend_point.gameObject.SetActive(!IsLocked());
			
			if (IsLocked())
			{
				cool_time.SetText(join_battle_time.GetRemainTimeText());
			}
			
			UpdateShaderLocked();
			
			next_update_time = Time.time + 1.0f;
		}
		
		public override void Update()
		{
			base.Update();
			
			// Rows without a timer never refresh here.
			if (Time.time >= next_update_time && join_battle_time != null)
			{
				RefreshData();
				next_update_time = Time.time + 1.0f;
			}
		}
		
		public void RefreshData()
		{
			cool_time.gameObject.SetActive(IsLocked());
			
			if (IsLocked())
			{
				cool_time.SetText(join_battle_time.GetRemainTimeText());
			}
			
			UpdateShaderLocked();
		}
		
		public void UpdateShaderLocked()
		{
			var is_lock = IsLocked();
			
			// Returning when nothing changed avoids calling Shader.Find and recoloring every
			// second.
			if (shader_locked == is_lock) return;
			
			shader_locked = is_lock;
			
			Shader shader;
			
			if (shader_locked == true)
			{
				shader = Shader.Find("DSCommon/UI/Grayscale");
			}
			else
			{
				shader = Shader.Find("DSCommon/UI/Basic");
			}
			
			board.SetShader(shader);
			account_picture_image.SetShader(shader);
			
			if (shader_locked == true)
			{
				account_name.SetColor(Color.gray);
			}
			else
			{
				Color c = new Color(221.0f/255.0f, 194.0f/255.0f, 194.0f/255.0f, 1.0f);
				
				account_name.SetColor(c);
			}
		}
		
		public Guardian GetGuardian()
		{
			return pc_guardian;
		}
		
		/// <summary>
		/// Each call flips the selection, so two calls return to unselected with the cancel button
		/// hidden.
		/// </summary>
		public void OnSelect()
		{
			is_selected = !is_selected;
			
			if(is_selected)
			{
				btn_cancel.gameObject.SetActive(true);
			}
			else
			{
				btn_cancel.gameObject.SetActive(false);
			}
		}

		public PlayerCharacter GetFriendCharacter()
		{
			return pc_data;
		}

		public void OnBtnCancel(ButtonControl b)
		{
			is_selected = false;
			btn_cancel.gameObject.SetActive(false);
		}
	}
}
