/*
 * Represents one selectable friend row in the party list. Setup fills it from a player character
 * or a friend guardian, looks up a join-battle record and reference data, and treats the row as
 * locked while that record is incomplete. Selection swaps the board texture. Once per second,
 * Update refreshes the cooldown and reward text and switches the row between grayscale and basic
 * shaders as the lock changes.
 */
using UnityEngine;
using TelteLor.UI;
using TelteLor.Scene;
using GarriNex.SandBox;
using static GarriNex.SandBox.RefFriends;
using GarriNex.Popup;

namespace GarriNex.MainUI
{
	public class UI_Party_Friend_Item : ScrollBoardItem
	{
		/// <summary>
		/// Applied as target_height on select, deselect and despawn alike, so selection does not
		/// change the row size.
		/// </summary>
		public float item_height;


		public FrameBoard board;
		public MeshSprite char_icon;
		public TextLabel char_name;
		public TextLabel char_level;

		public PictureControl account_picture;
		public MeshSprite account_picture_image;
		public TextLabel account_name;

		public TextLabel rp_count;
		public TextLabel cool_time;

		public Texture[] char_icons;
		public Texture[] board_texs;

		[HideInInspector]
		public PlayerCharacter pc_data;
		//for guardian
		public GarriNex.SandBox.Friends.FriendGuardian pc_guardian;
		public string guardian_account_id;
		public string guardian_account_type;

		
		[HideInInspector]
		public RefFriends_Record ref_friend;

		[HideInInspector]
		public JoinBattleTime join_battle_time;

		/// <summary>
		/// The next time Update may refresh the row; Setup sets it one second ahead.
		/// </summary>
		float next_update_time;
		/// <summary>
		/// The last lock state applied to the shaders. It starts false, so a row that begins
		/// unlocked keeps its current shaders.
		/// </summary>
		bool shader_locked;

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
		/// Resets the highlight and ends alpha fading so a pooled row is reused in its normal
		/// state.
		/// </summary>
		void OnPool_Despawn()
		{
			target_height = item_height;
			board.SetTexture(board_texs[0]);

			RenderBase.EndAlphaFading(transform);
		}

		void OnFadeEnd(bool is_fade_out)
		{
			if (is_fade_out)
			{
				gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// No join record means the row is never locked; otherwise it stays locked until the record
		/// reports completion.
		/// </summary>
		public bool IsLocked()
		{
			if (join_battle_time == null)
				return false;
			return !join_battle_time.IsCompleted();
		}

		public void Setup(PlayerCharacter pc)
		{
			pc_data = pc;

			// Reference data is chosen by level difference; for example, a level 12 friend seen by
			// a level 10 character uses GetRefData(2).
			ref_friend = GarriNex.SandBox.RefFriends.GetInstance().GetRefData(pc.Level - GarriNexSandBox.instance.GetGameUserInfo().GetCurCharacter().Level);

			join_battle_time = UserJoinBattleTime.instance.Find(pc_data);


			// Without reference data, the row keeps its previous UI, and Update never refreshes
			// it.
			if (ref_friend == null)
				return;

			char_icon.SetTexture(char_icons[pc.Class - 1]);
			char_name.SetText(pc.Name);

			char_level.SetText("Lv." + pc.Level);

			if (UnityEngine.Application.isEditor)
			{
				account_name.SetText("UnityEditor");
			}

			cool_time.gameObject.SetActive(IsLocked());
			// The reward count is shown only when the row is unlocked and the party is not in raid
			// mode.
			rp_count.gameObject.SetActive(!IsLocked() && !UI_Party.instance.raid_mode);

			rp_count.SetText("+" + ref_friend.gain_rp);
			if (IsLocked())
				cool_time.SetText(join_battle_time.GetRemainTimeText());

			UpdateShaderLocked();

			next_update_time = Time.time + 1f;
		}

		public void Setup(GarriNex.SandBox.Friends.FriendGuardian fg)
		{
			pc_guardian = fg;

			join_battle_time = UserJoinBattleTime.instance.Find(fg);

			// Guardian rows always use the reference record for 1, while their label shows a fixed
			// "+ 1".
			ref_friend = GarriNex.SandBox.RefFriends.GetInstance().GetRefData(1);
			
			if (ref_friend == null)
				return;
			
			char_icon.SetTexture(fg.GetIconTexturePath(), AssetType.etc);
			char_name.SetText(fg.GetName());
			
			char_level.SetText("Lv." + fg.Level);

			cool_time.gameObject.SetActive(IsLocked());
			rp_count.gameObject.SetActive(!IsLocked() && !UI_Party.instance.raid_mode);
			
			rp_count.SetText("+ 1");
			if (IsLocked())
				cool_time.SetText(join_battle_time.GetRemainTimeText());
			
			UpdateShaderLocked();
			
			next_update_time = Time.time + 1f;
		}

		public override void Update()
		{
			base.Update();

			// Cooldown text updates once per second, and only for rows that have a join record and reference data.
			if (Time.time >= next_update_time)
			{
				if (join_battle_time != null && ref_friend != null)
				{
					RefreshData();

					next_update_time = Time.time + 1f;
				}
			}
		}

		public void RefreshData()
		{
			cool_time.gameObject.SetActive(IsLocked());
			rp_count.gameObject.SetActive(!IsLocked() && !UI_Party.instance.raid_mode);

			rp_count.SetText("+" + ref_friend.gain_rp);
			
			if (IsLocked())
				cool_time.SetText(join_battle_time.GetRemainTimeText());

			
			UpdateShaderLocked();
		}

		public void UpdateShaderLocked()
		{
			bool is_locked = IsLocked();

			// Shaders and colours change only when the lock state flips, not on every refresh.
			if (shader_locked == is_locked)
				return;
			
			shader_locked = is_locked;

			Shader new_shader;
			
			if (shader_locked)
				new_shader = Shader.Find("DSCommon/UI/Grayscale");
			else
				new_shader = Shader.Find("DSCommon/UI/Basic");
			
			board.SetShader(new_shader);
			char_icon.SetShader(new_shader);
			account_picture_image.SetShader(new_shader);
			
			if (shader_locked)
			{
				char_name.SetColor(Color.gray);
				account_name.SetColor(Color.gray);
			}
			else
			{
				// Unlocked names use the colour (221, 194, 194) out of 255.
				Color new_color = new Color(221 / 255f, 194 / 255f, 194 / 255f, 1);
				char_name.SetColor(new_color);
				account_name.SetColor(new_color);
			}
		}
	}
}
