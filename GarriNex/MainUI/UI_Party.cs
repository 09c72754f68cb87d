/*
 * Drives the party popup shown before entering a normal stage or a raid. Show stores the map
 * record, fills the header from the current user and character, raises the input layer and fades
 * the panel in. When the fade-in ends, a coroutine builds the scrollable list of friend guardians.
 * Update keeps cash and energy or raid points current through revision counters. Picking a friend
 * row or a hero button updates the friend slot and the hero highlight, and the enter button hands
 * control to EnterToField. Hide and the close button lower the layer and fade out, and the object
 * is deactivated once the fade-out ends.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TelteLor;
using TelteLor.UI;
using TelteLor.Scene;
using TelteLor.Audio;
using GarriNex.SandBox;
using static GarriNex.SandBox.RefMap;
using TelteLor.MiniJSON;
using GarriNex.Popup;

namespace GarriNex.MainUI
{
	[RequireComponent(typeof(PopupPanel))]
	public class UI_Party : ScrollBoardControl
	{
		/// <summary>
		/// Assigned in InitSingleton; other scripts, such as the friend rows reading raid_mode,
		/// reach the popup through it.
		/// </summary>
		public static UI_Party instance;

		public UI_Party_Friend_Item item_source;
		public UI_Party_Friend_Desc item_desc;

		public ButtonControl btn_close;
		public ButtonControl btn_invite;
		public ButtonControl btn_enter;
		public ButtonControl btn_unselect;

		public NumberTextLabel cash_value;
		public NumberTextLabel energy_value;
		public TextLabel play_energy;

		public MeshSprite mob_icon;
		public MeshSprite mob_attr_icon;

		public MeshSprite char_icon;
		public TextLabel char_level;

		public MeshSprite friend_icon;
		public TextLabel friend_level;

		public Texture[] class_icons;

		public Transform loading;
		public UI_Party_Hero_Item[] hero_items;

		public AudioClip audio_enter;

		/// <summary>
		/// Index 0 is shown for normal battles and index 1 for raids; Show toggles both arrays from
		/// raid_battle.
		/// </summary>
		public MeshSprite[] title_energy_icons;
		public MeshSprite[] enter_energy_icons;

		public GameObject effect_source;

		public MeshSprite mode_icon;
		public Texture[] mode_texs;

		[HideInInspector]
		public RefMap_Record ref_map;

		PopupPanel popup_panel;
		GameUser user;
		/// <summary>
		/// Last applied revisions; Show resets both to -1 so the next Check_n_Refresh always
		/// updates the labels.
		/// </summary>
		int user_revision_id;

		PlayerCharacter cur_char;
		int char_revision_id;

		[HideInInspector]
		public bool raid_mode;
		
		[HideInInspector]
		public PlayerCharacter cur_friend;
		/// <summary>
		/// The chosen friend guardian, or null when the friend slot is empty.
		/// </summary>
		public GarriNex.SandBox.Friends.FriendGuardian cur_guardian;

		/// <summary>
		/// At most one hero button is highlighted; OnBtnSelectHero deselects the previous one
		/// first.
		/// </summary>
		UI_Party_Hero_Item selected_hero;

		/// <summary>
		/// Registers the singleton, starts the panel and spinner hidden, and wires the buttons.
		/// Callbacks are bound by method name on this GameObject, so renaming OnBtnClose or the
		/// other handlers silently disconnects them.
		/// </summary>
		void InitSingleton()
		{
			instance = this;
			popup_panel = GetComponent<PopupPanel>();

			gameObject.SetActive(false);
			loading.gameObject.SetActive(false);

			btn_close.SetCallback(gameObject, "OnBtnClose");
			btn_invite.SetCallback(gameObject, "OnBtnInvite");
			btn_enter.SetCallback(gameObject, "OnBtnEnter");
			btn_unselect.SetCallback(gameObject, "OnBtnUnselect");

			foreach (UI_Party_Hero_Item i in hero_items)
				i.SetCallback(gameObject, "OnBtnSelectHero");


			// The effect is kept inactive as a template that SpawnEffect clones.
			effect_source.gameObject.SetActive(false);
		}

		/// <summary>
		/// Relies on popup_panel and the wiring from InitSingleton, so InitSingleton must run
		/// first. The list is emptied here and refilled only after the fade-in finishes.
		/// </summary>
		public void Show(RefMap_Record rm, int mode_index, bool raid_battle)
		{
			ref_map = rm;
			raid_mode = raid_battle;

			title_energy_icons[0].gameObject.SetActive(!raid_battle);
			title_energy_icons[1].gameObject.SetActive(raid_battle);
			enter_energy_icons[0].gameObject.SetActive(!raid_battle);
			enter_energy_icons[1].gameObject.SetActive(raid_battle);

			user = GarriNex.SandBox.GarriNexSandBox.instance.GetGameUserInfo();
			cur_char = user.GetCurCharacter();
			// Forces the first Check_n_Refresh to apply cash and energy, even if the revisions are
			// unchanged since the last opening.
			user_revision_id = -1;
			char_revision_id = -1;

			loading.gameObject.SetActive(true);
			HideItem(item_source, item_desc);

			RemoveAllItems();
			InitData();

			// This LayerUp is undone by Hide, or by the second LayerDown in OnBtnEnter. The
			// panel's controls are placed on the new top layer.
			InputModule.LayerUp();
			BaseControl.SetInputLayer(transform, InputModule.layer);

			gameObject.SetActive(true);
			popup_panel.FadeIn();
		}

		public void Hide()
		{
			InputModule.LayerDown();
			popup_panel.FadeOut();
		}

		/// <summary>
		/// On fade-in, the list build starts; on fade-out, the panel is deactivated, which matches
		/// the way Hide only starts a fade.
		/// </summary>
		void OnFadeEnd(bool is_fade_out)
		{
			if (is_fade_out)
			{
				gameObject.SetActive(false);
			}
			else
			{
				StartCoroutine(MakeCharList());
			}
		}

		/// <summary>
		/// In the editor only, requests guardian leader info for each listed test account except
		/// the signed-in one, one after another.
		/// </summary>
		IEnumerator PrepareFriends()
		{
			if (UnityEngine.Application.isEditor)
			{
				string[] id_list = {
					"UnityEditor:3CC40F2D-CF59-5630-8182-E54CA6987356",
					"UnityEditor:8E75E8BD-9585-5A50-8992-CA942E1D37D2",
					"UnityEditor:99EFF54D-5A4D-51CF-95FF-9E57758B022E"
				};
				string account_id = GarriNex.SandBox.GarriNexSandBox.instance.GetAccountId();
				Debug.Log("this: " + account_id);
				foreach (string id in id_list)
				{
					if (id == account_id)
						continue;
					JsonDic result = new JsonDic();
					yield return GarriNex.SandBox.GarriNexSandBox.instance.LoadFriendInfoGuardianLeaderReq(
						id, "unityeditor", result);
				}
			}
		}

		/// <summary>
		/// In the editor, waits one second first. The friend rows are rebuilt from the display list
		/// and replace items wholesale, then PostBuildItemList runs and the spinner is hidden.
		/// </summary>
		IEnumerator MakeCharList()
		{
			if (UnityEngine.Application.isEditor)
				yield return new WaitForSeconds(1f);

			yield return StartCoroutine(PrepareFriends());

			List<UI_Party_Friend_Item> list_item = new List<UI_Party_Friend_Item>();

			GarriNex.SandBox.Friends.FriendGuardian[] guardian_list = GarriNex.SandBox.Friends.instance.GetLeaderGuardianDisplayList();
			foreach (GarriNex.SandBox.Friends.FriendGuardian fg in guardian_list)
			{
				UI_Party_Friend_Item new_item = MakeNewItem();
				new_item.Setup(fg);

				list_item.Add(new_item);

			}

			items = list_item.ToArray();
			PostBuildItemList();


			loading.gameObject.SetActive(false);
		}

		public void RefreshHeroes()
		{
		}

		/// <summary>
		/// Returns the first hero button whose reference hero has the given class_type, or null if
		/// none matches.
		/// </summary>
		public UI_Party_Hero_Item FindHeroItem(int class_type)
		{
			foreach (UI_Party_Hero_Item i in hero_items)
			{
				if (i.ref_hero.class_type == class_type)
					return i;
			}

			return null;
		}

		/// <summary>
		/// cur_char.Class is 1-based here, so Class 2 shows class_icons[1].
		/// </summary>
		void InitData()
		{
			RefreshHeroes();
			selected_hero = null;

			char_icon.SetTexture(class_icons[cur_char.Class - 1]);
			char_level.SetText("Lv." + cur_char.Level);

			// Clears the friend slot and any row selection left over from an earlier opening.
			SelectFriend(null);
			
			cash_value.SetValueNow(user.Cash);

			if (raid_mode)
			{
				energy_value.SetValueNow((long)cur_char.Rp);
				play_energy.SetText(ref_map.play_rp + " Enter");
			}
			else
			{
				energy_value.SetValueNow(cur_char.Energy);
				play_energy.SetText(ref_map.play_energy + " Enter");
			}

			// Because the revisions were just reset to -1, this immediately replaces the plain
			// "Enter" text above with the localized string and its colour.
			Check_n_Refresh();
		}

		/// <summary>
		/// Takes a pooled copy of the row template, activates it, parents it under scroll_root and
		/// links it back to this panel.
		/// </summary>
		UI_Party_Friend_Item MakeNewItem()
		{
			GameObject new_item = Pool.Spawn(item_source.transform).gameObject;
			new_item.gameObject.SetActive(true);
			
			ChildAttachData.AttachToParent(scroll_root, new_item);
			
			UI_Party_Friend_Item item = new_item.GetComponent<UI_Party_Friend_Item>();
			item.owner = this;

			return item;
		}

		public override void Update()
		{
			base.Update();
			Check_n_Refresh();
		}

		/// <summary>
		/// Only revision changes trigger label updates. For example, in raid mode with Rp 4 and
		/// play_rp 5, the enter cost turns red; with Rp 5 it turns white.
		/// </summary>
		void Check_n_Refresh()
		{
			if (user.revision != user_revision_id)
			{
				user_revision_id = user.revision;

				cash_value.SetValue(user.Cash);
			}
			
			if (cur_char.revision != char_revision_id)
			{
				char_revision_id = cur_char.revision;

				if (raid_mode)
				{
					energy_value.SetValue((long)cur_char.Rp);
					play_energy.SetText(MultiLangTable.GetString("BATTLE_PARTY_ENTER", ref_map.play_rp));

					if (cur_char.Rp >= ref_map.play_rp)
						play_energy.SetColor(Color.white);
					else
						play_energy.SetColor(Color.red);
				}
				else
				{
					energy_value.SetValue(cur_char.Energy);
					play_energy.SetText(MultiLangTable.GetString("BATTLE_PARTY_ENTER", ref_map.play_energy));

					if (cur_char.Energy >= ref_map.play_energy)
						play_energy.SetColor(Color.white);
					else
						play_energy.SetColor(Color.red);
				}
			}
		}

		/// <summary>
		/// Locked rows, whose join-battle cooldown is still running, are ignored and the current
		/// selection stays. Otherwise the old row is deselected and the new guardian fills the
		/// friend slot with an effect.
		/// </summary>
		protected override void OnSelChanged(ScrollBoardItem new_item)
		{
			UI_Party_Friend_Item t_new_item = (UI_Party_Friend_Item)new_item;

			if (t_new_item.IsLocked())
				return;

			if (selected_item)
				selected_item.OnDeselected();

			new_item.OnSelected();
			selected_item = new_item;

			cur_guardian = t_new_item.pc_guardian;
			friend_icon.SetTexture(cur_guardian.GetIconTexturePath(), AssetType.etc);
			friend_level.SetText("Lv." + cur_guardian.Level);
			friend_level.gameObject.SetActive(true);

			btn_unselect.gameObject.SetActive(true);

			SpawnEffect();
		}

		/// <summary>
		/// Clicking the row that is already selected does nothing.
		/// </summary>
		protected override void OnSameSelClicked()
		{
		}

		/// <summary>
		/// Clears the selected raid battle context before the panel fades out.
		/// </summary>
		void OnBtnClose(ButtonControl b)
		{
			GarriNexSandBox.instance.GetGameUserInfo().SetSelectRaidBattleContext(null);
			Hide();
		}

		void OnBtnInvite(ButtonControl b)
		{
		}

		/// <summary>
		/// Stops the music, plays the enter sound and raises the input layer so nothing else can be
		/// pressed while requests run. In normal mode, it first waits on FieldBattleAbandonedReq
		/// and stops, lowering the layer, on any result other than "ok".
		/// </summary>
		IEnumerator OnBtnEnter(ButtonControl b)
		{
			BGMModule.Stop(0.1f);
			SoundEffectModule.Play(audio_enter);

			InputModule.LayerUp();


			JsonDic result = new JsonDic();
			if (!raid_mode)
			{
				result.Clear();
				yield return GarriNexSandBox.instance.FieldBattleAbandonedReq(result);
				if (result.GetString("result") != "ok")
				{
					InputModule.LayerDown();
					yield break;
				}
				

				result.Clear();
			}

			// A non-ok result lowers the layer and maps known result strings to localized alert
			// popups. An unrecognized result shows an alert only in raid mode, with the dungeon
			// key appended.
			if (result.GetString("result") != "ok")
			{
				InputModule.LayerDown();

				switch (result.GetString("result"))
				{
				case "not enough energy":
					UI_Popup.Spawn_NotEnoughEnergy();
					break;
				case "not enough rp":
					UI_Popup.Spawn_CommonAlert(MultiLangTable.GetString("POPUP_BATTLE_NOT_ENOUGH_RP"));
					break;
				case "not enough inventory":
					UI_Popup.Spawn_CommonAlert(MultiLangTable.GetString("POPUP_BATTLE_INVENTORY_FULL"));
					break;
				case "not enough user storage":
					UI_Popup.Spawn_CommonAlert(MultiLangTable.GetString("POPUP_BATTLE_STORAGE_FULL"));
					break;
				case "too early to join friend":
					UI_Popup.Spawn_CommonAlert(MultiLangTable.GetString("POPUP_BATTLE_TOO_EARLY_JOIN_FRIEND"));
					break;
				case "not enough hero":
					UI_Popup.Spawn_CommonAlert(MultiLangTable.GetString("POPUP_BATTLE_NOT_ENOUGH_HERO"));
					break;

				case "join count exceeded":
					UI_Popup.Spawn_CommonAlert(MultiLangTable.GetString("POPUP_RAID_JOIN_COUNT_EXCEEDED"));
					break;
				case "already finished":
					UI_Popup.Spawn_CommonAlert(MultiLangTable.GetString("POPUP_RAID_ALREADY_FINISHED"));
					break;
				case "time over and finished":
					UI_Popup.Spawn_CommonAlert(MultiLangTable.GetString("POPUP_RAID_TIME_OVER_AND_FINISHED"));
					break;
				case "time over and failed":
					UI_Popup.Spawn_CommonAlert(MultiLangTable.GetString("POPUP_RAID_TIME_OVER_AND_FAILD"));
					break;
				default:
					if (raid_mode)
						UI_Popup.Spawn_CommonAlert(result.GetString("result") + "Dungeon Key : " + 
					                           GarriNexSandBox.instance.GetGameUserInfo().GetSelectRaidBattleContext().GetDungeonKey());

					break;
				}

				yield break;
			}

			// The chosen friend's character data goes into the field battle context before the
			// scene change.
			FieldBattleContext field_context = GarriNexSandBox.instance.GetGameUserInfo().GetFieldBattleContext();
			field_context.friend_pc_data = cur_friend;

			// Two LayerDown calls balance the LayerUp from this press and the one from Show.
			InputModule.LayerDown();

			InputModule.LayerDown();
			// A raid passes mode index 3 to EnterToField; any other battle passes 0.
			int battle_mode_index = 0;
			if (raid_mode)
			{
				battle_mode_index = 3;
			}

			instance.gameObject.SetActive(false);
			UI_Stage_Normal.instance.Hide();
			EnterToField.Spawn(ref_map.res_obj, battle_mode_index, MainControl.instance.first_pass_release_objects, SceneChangeHint.MoveToField_Raid);
		}

		void OnBtnUnselect(ButtonControl b)
		{
			SelectFriend(null);
		}

		/// <summary>
		/// Null empties the slot: it shows class_icons[3], hides the level and unselect button, and
		/// drops any row selection together with its description. A guardian fills the slot and
		/// plays the effect. Both paths refresh the description's button.
		/// </summary>
		public void SelectFriend(GarriNex.SandBox.Friends.FriendGuardian fg)
		{
			cur_guardian = fg;

			if (cur_guardian == null)
			{
				friend_icon.SetTexture(class_icons[3]);
				friend_level.gameObject.SetActive(false);
				btn_unselect.gameObject.SetActive(false);

				if (selected_item != null)
				{
					HideItem(item_desc.transform);
					selected_item.OnDeselected();
					selected_item = null;
				}
				
			}
			else
			{
				friend_icon.SetTexture(cur_guardian.GetIconTexturePath(), AssetType.etc);
				friend_level.SetText("Lv." + cur_guardian.Level);
				friend_level.gameObject.SetActive(true);

				btn_unselect.gameObject.SetActive(true);

				SpawnEffect();
			}

			item_desc.UpdateButton();
		}

		/// <summary>
		/// Clones the inactive template under the template's own parent and adds DestroyDelayTime,
		/// set up with 0.51.
		/// </summary>
		void SpawnEffect()
		{
			GameObject new_effect = (GameObject)Object.Instantiate(effect_source);
			new_effect.gameObject.SetActive(true);
			
			DestroyDelayTime ddt = new_effect.AddComponent<DestroyDelayTime>();
			ddt.Setup(0.5100001f);
			
			ChildAttachData.AttachToParent(effect_source.transform.parent, new_effect.transform);
		}
		
		/// <summary>
		/// Ignores buttons with no reference hero. An unowned hero (count 0 or less) opens the buy
		/// popup instead. Otherwise, it makes this the only highlighted hero and deselects any
		/// friend row.
		/// </summary>
		public void OnBtnSelectHero(UI_Party_Hero_Item i)
		{
			if (i.ref_hero == null)
				return;

			if (i.hero_count <= 0)
			{
				GarriNex.Popup.UI_Popup_Buy.Spawn_BuyHero(i.ref_hero);
				return;
			}

			if (selected_hero != null)
			{
				selected_hero.OnDeselected();
				selected_hero = null;
			}

			//friend auto deselect
			if (selected_item != null)
			{
				HideItem(item_desc.transform);
				selected_item.OnDeselected();
				selected_item = null;
			}
			
			selected_hero = i;
			selected_hero.OnSelected();
		}

		/// <summary>
		/// After a purchase, re-selects the button whose ref_hero is the same record; nothing is
		/// selected if none matches.
		/// </summary>
		public void OnBuyHero(GarriNex.SandBox.RefHeroes.RefHeroes_Record ref_hero)
		{
			instance.RefreshHeroes();

			foreach (UI_Party_Hero_Item i in hero_items)
			{
				if (i.ref_hero == ref_hero)
				{
					OnBtnSelectHero(i);
					break;
				}
			}
		}
	}
}
