/*
 * Shows one row of the friend guardian list: the friend's character, their leader guardian and the
 * friend's battle cooldown. Setup fills the row from a PlayerCharacter and FriendGuardian and
 * looks up a JoinBattleTime, which drives IsLocked. Locked rows turn grayscale and offer a paid
 * reset; Update refreshes the cooldown text about once a second. The select button toggles
 * is_selected and reports it to UI_Select_Friend_Guardian.instance.
 */
using UnityEngine;
using TelteLor;
using TelteLor.Scene;
using TelteLor.UI;
using TelteLor.MiniJSON;
using GarriNex.Popup;
using GarriNex.SandBox;
using GarriNex.SNS;

namespace GarriNex.MainUI
{
	public class UI_Select_Friend_Guardian_Item : ScrollBoardItem {
		// References.............................................................
		public float item_height = 0.0f;
		public FrameBoard board = null;
		public MeshSprite guardian_board = null;
		public MeshSprite guardian_icon = null;
		public MeshSprite guardian_type = null;
		public MeshSpriteArray guardian_star = null;
		public MeshSprite guardian_enchant_base = null;
		public TextLabel guardian_level = null;
		public PictureControl account_picture = null;
		public MeshSprite account_picture_image = null;
		public MeshSprite icon_kakao = null;
		public TextLabel account_name = null;
		public TextLabel cool_time = null;
		public TextLabel txt_level = null;
		public TextLabel txt_add_friend_point = null;
		public TextLabel guardian_enchant_level = null;
		public ButtonControl btn_select = null;
		public ButtonControl btn_use_now = null;
		public TextLabel cash_value = null;
		public FrameBoard board_blind = null;
		/// <summary>
		/// Index 0 is the normal board and index 1 the selected board.
		/// </summary>
		public Texture[] board_texs = null;

		/// <summary>
		/// Index 0 is the select look and index 1 the cancel look, swapped by OnSelect.
		/// </summary>
		public Texture[] button_texs = null;
		public ThreeDivFrame frame_select_btn = null;
		public TextLabel txt_select_btn = null;
		
		// Instance...............................................................
		[HideInInspector]
		public PlayerCharacter pc_data = null;
		public Friends.FriendGuardian pc_guardian = null;
		public string guardian_account_id;
		public string guardian_account_type;
		[HideInInspector]
		public RefFriends.RefFriends_Record ref_friend = null;
		[HideInInspector]
		public JoinBattleTime join_battle_time;
		
		/// <summary>
		/// Time.time of the next cooldown refresh in Update.
		/// </summary>
		private float next_update_time = 0.0f;
		/// <summary>
		/// Last applied lock look. UpdateShaderLocked swaps shaders only when this changes, so a
		/// row that starts unlocked keeps its default shaders.
		/// </summary>
		private bool shader_locked = false;
		/// <summary>
		/// Toggled on each OnSelect press and sent to the list as the select or deselect flag.
		/// </summary>
		private bool is_selected = false; // @see OnSelect
		/// <summary>
		/// Cash price last computed for the cooldown reset, passed to the buy popup.
		/// </summary>
		private int reset_cost = 0;

		// Constructor(s).........................................................

		public void Awake() {
			// Callbacks are bound by method name, so OnSelect and OnUseNow must keep these names.
			this.btn_select.SetCallback(this.gameObject, "OnSelect");
			this.btn_use_now.SetCallback(this.gameObject, "OnUseNow");
			this.board_blind.gameObject.SetActive(false);
			
			this.txt_select_btn.SetText( TelteLor.UI.MultiLangTable.GetString("FRIEND_SELECT_BTN_SELECT") );
			this.is_selected = false;
		}	// Awake

		/// <summary>
		/// Resets the height to the collapsed value; OnSelChanged then raises target_height to make
		/// room for the attached panel.
		/// </summary>
		public override void OnSelected() {
			this.target_height = item_height;
			this.board.SetTexture(this.board_texs[1]);
		}	// OnSelected

		public override void OnDeselected() {
			this.target_height = item_height;
			this.board.SetTexture(this.board_texs[0]);
		}	// OnDeselected

		// Called by pool.
		private void OnPool_Despawn() {
			this.target_height = item_height;
			this.board.SetTexture(this.board_texs[0]);
			RenderBase.EndAlphaFading(this.transform);
		}	// OnPool_Despawn
		
		private void OnFadeEnd(bool is_fade_out) {
			if(is_fade_out)
				this.gameObject.SetActive(false);
		}	// OnFadeEnd

		/// <summary>
		/// A row without a cooldown record is never locked.
		/// </summary>
		public bool IsLocked() {
			if(this.join_battle_time == null)
				return false;
			return !this.join_battle_time.IsCompleted();
		}	// IsLocked

		/// <summary>
		/// A row that is not selectable gets the blind overlay and a disabled collider. A locked
		/// row shows the use-now button only while selectable; an unlocked row shows the select
		/// button only while selectable.
		/// </summary>
		public void SetSelectAble(bool b) {
			this.board_blind.gameObject.SetActive(!b);

			// select button disable.
			if(this.IsLocked()) {
				this.btn_select.gameObject.SetActive(false);
				this.btn_use_now.gameObject.SetActive(b);
				// Cost is whole remaining hours plus one, times the per-hour price. Example: 2h30m
				// left at 10 per hour gives (2 + 1) * 10 = 30.
				this.reset_cost = ((int)join_battle_time.GetRemainTime().TotalHours + 1) * (int)RefConfig.GetInstance().GetDouble("cash_for_reset_friend_cool_time_per_hour");
				this.cash_value.SetText( this.reset_cost.ToString() );
			} else {
				this.btn_select.gameObject.SetActive(b);
				this.btn_use_now.gameObject.SetActive(false);
			}	// if

			this.col.enabled = b;
		}	// SetSelectAble

		// Update data into ref data.
		public void Setup(PlayerCharacter pc, Friends.FriendGuardian fg) {
			this.pc_data = pc;
			this.pc_guardian = fg;
			this.join_battle_time = UserJoinBattleTime.instance.Find(fg);
			if(this.join_battle_time == null) {
				this.join_battle_time = UserJoinBattleTime.instance.Find(pc);	
			}			
			this.ref_friend = RefFriends.GetInstance().GetRefData(1);

			if(this.ref_friend == null) return;

			// check guardian data.
			if(fg != null) {
				this.guardian_board.SetTexture(GameItem.GetGradeTexture_Light(1), AssetType.etc);
				this.guardian_star.gameObject.SetActive(true);
				this.guardian_star.Setup(fg.GetGrade());
				this.guardian_icon.SetTexture((fg.GetIconTexturePath()), AssetType.etc);
				this.guardian_level.SetText("Lv." + fg.Level);
				this.guardian_type.gameObject.SetActive(true);
				this.guardian_type.SetTexture(Guardian.GetGuardianTypeFrame(fg.GetGuardianType()), AssetType.etc);
				// show enchant level.
				if(fg.EnchantedLevel > 0) {
					this.guardian_enchant_level.gameObject.SetActive(true);
					this.guardian_enchant_level.SetText( string.Format("+{0}", fg.EnchantedLevel) );
				} else {
					this.guardian_enchant_level.gameObject.SetActive(false);
				}	// if
			} else {
				this.guardian_level.SetText(string.Empty);
				this.guardian_type.gameObject.SetActive(false);
				this.guardian_enchant_level.gameObject.SetActive(false);
				this.guardian_star.gameObject.SetActive(false);
			}	// if
			
			// main character.
			this.txt_level.SetText( MultiLangTable.GetString("RAID_BATTLE_MONSTER_LEVEL", pc.Level.ToString()) );

			// Outside the editor, a matching app friend supplies the nickname and profile picture.
			// Otherwise the character name and a class icon are used, where Class 1 maps to
			// char_icons[0].
			if(!Application.isEditor) {				
				this.guardian_account_id = pc.AccountId;
				this.guardian_account_type = pc.AccountType;
				SNSFriend f = SNSFriends.GetAppFriend(this.guardian_account_id);
				if(f != null) {
					this.account_name.SetTextBlocks(TextLabel.MakeTextBlocks( f.GetNickname() ) );
					this.account_picture.Setup(f.GetProfileImageUrl(), f.GetProfileImageFilePath());
					this.icon_kakao.gameObject.SetActive(true);
				} else {
					this.account_name.SetTextBlocks(TextLabel.MakeTextBlocks(pc.Name) );
					this.account_picture_image.SetTexture( UI_Select_Friend_Guardian.instance.char_icons[pc.Class - 1] );
					this.icon_kakao.gameObject.SetActive(false);
				}	// if

				// taking lug.
				this.account_name.MakeLetters();
				this.account_name.SetTextEllipsis();
			} else {
				// test data.
				this.guardian_account_id = pc.AccountId;
				this.account_name.SetText(pc.Name);
				this.guardian_account_type = pc.AccountType;
				this.icon_kakao.gameObject.SetActive(false);
			}	// if

			this.cool_time.gameObject.SetActive(this.IsLocked());

			// The friendship point reward text is shown only on unlocked rows.
			int friendship_point = (int) RefConfig.GetInstance().GetDouble("friendship_point_for_self");
			this.txt_add_friend_point.SetText( MultiLangTable.GetString("BATTLE_PARTY_FRIEND_POINT", friendship_point.ToString()) );
			this.txt_add_friend_point.gameObject.SetActive( !this.IsLocked() );

			if(this.IsLocked()) {
				this.cool_time.SetText( this.join_battle_time.GetRemainTimeText() );
				this.btn_select.gameObject.SetActive(false);
				this.btn_use_now.gameObject.SetActive(true);
				this.reset_cost = ((int)join_battle_time.GetRemainTime().TotalHours + 1) * (int)RefConfig.GetInstance().GetDouble("cash_for_reset_friend_cool_time_per_hour");
				this.cash_value.SetText( this.reset_cost.ToString() );
			} else {
				this.btn_select.gameObject.SetActive(true);
				this.btn_use_now.gameObject.SetActive(false);
			}	// if

			UpdateShaderLocked();

			// The first periodic refresh comes one second after setup.
			this.next_update_time = Time.time + 1.0f;
		}	// Setup

		// Every frame.
		public override void Update() {
			// Refreshes only rows that have a cooldown record; without one, next_update_time is
			// not advanced, so the check simply repeats each frame.
			base.Update();

			if(Time.time >= this.next_update_time)
				if(this.join_battle_time != null) {
					RefreshData();
					this.next_update_time = Time.time + 1.0f;
				}	// if
		}	// Update
		
		/// <summary>
		/// Updates the countdown text and switches to the grayscale look when the lock state
		/// changes.
		/// </summary>
		public void RefreshData() {
			// cool time.
			this.cool_time.gameObject.SetActive(this.IsLocked());
			if(this.IsLocked())
				this.cool_time.SetText( join_battle_time.GetRemainTimeText() );

			// update shader.
			UpdateShaderLocked();
		}	// RefreshData

		/// <summary>
		/// Does nothing when the lock state is unchanged. Otherwise it swaps every sprite between
		/// the grayscale and basic shaders and sets the name color and buttons for the new state,
		/// recomputing the reset cost when locked.
		/// </summary>
		public void UpdateShaderLocked() {
			bool b = (this.IsLocked());
			if(this.shader_locked == b) return;

			this.shader_locked = b;

			Shader s;
			if(this.shader_locked)
				s = Shader.Find("DSCommon/UI/Grayscale");
			else
				s = Shader.Find("DSCommon/UI/Basic");

			board.SetShader(s);
			guardian_icon.SetShader(s);
			guardian_board.SetShader(s);
			guardian_type.SetShader(s);
			account_picture_image.SetShader(s);
			guardian_enchant_base.SetShader(s);
			guardian_star.SetShader(s);
			
			if(shader_locked) {
				account_name.SetColor(Color.gray);
				this.btn_select.gameObject.SetActive(false);
				this.btn_use_now.gameObject.SetActive(true);
				this.reset_cost = ((int)join_battle_time.GetRemainTime().TotalHours + 1) * (int)RefConfig.GetInstance().GetDouble("cash_for_reset_friend_cool_time_per_hour");
				this.cash_value.SetText( this.reset_cost.ToString() );
			} else {
				// RGB(221,194,194)
				Color text_color = new Color(221.0f/255.0f, 194.0f/255.0f, 194.0f/255.0f, 1.0f);
				account_name.SetColor(text_color);
				this.btn_select.gameObject.SetActive(true);
				this.btn_use_now.gameObject.SetActive(false);
			}	// if
		}	// UpdateShaderLocked
		
		public Guardian GetGuardian() { return pc_guardian; }

		// Cooltime Reset....................................................
		private void OnUseNow(ButtonControl b) {
			// Opens the buy popup with the last computed cost and passes this row along with the
			// friend's account.
			UI_Popup_Buy.Spawn_ResetFriendCooltime(this.reset_cost, pc_data.AccountId, pc_data.AccountType, this);
		}	// OnUseNow

		/// <summary>
		/// Runs Setup again with the stored data, which also looks up the cooldown record again.
		/// </summary>
		public void RefreshCurrentInfo() {
			Setup(pc_data, pc_guardian);
		}	// RefreshCurrentInfo

		/// <summary>
		/// Each press flips the selected state, swaps the button texture and text between select
		/// and cancel, then reports the new state to the list.
		/// </summary>
		public void OnSelect(ButtonControl b) {
			this.is_selected = !this.is_selected;

			if(is_selected) {
				this.frame_select_btn.SetTexture( this.button_texs[1] );
				this.txt_select_btn.SetText( TelteLor.UI.MultiLangTable.GetString("POPUP_BUTTON_CANCEL") );
			}	// if
			else {
				this.frame_select_btn.SetTexture( this.button_texs[0] );
				this.txt_select_btn.SetText( TelteLor.UI.MultiLangTable.GetString("FRIEND_SELECT_BTN_SELECT") );
			}	// if
			
			UI_Select_Friend_Guardian.instance.SetSelectFriendGuardian(this, this.is_selected);
		}	// OnSelect
	}	// UI_Select_Friend_Guardian_Item
}	// GarriNex.MainUI
