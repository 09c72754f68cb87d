/*
 * Shows the defeat popup in the field. Show counts the revive potions in the current character's
 * inventory and picks the first stack as the one to use. It then shows either the revive button or
 * the replay button, depending on whether any potion exists. Update compares the inventory and
 * character revision numbers saved in Show with the live ones, and rebuilds the potion count or
 * the energy display when they move. Each button leads back to FieldControl: revive requests use
 * of a potion and reports true through OnEnd_UIDead, exit reports false, and replay tops up energy
 * if needed before ending the battle as a replay.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using GarriNex;
using GarriNex.SandBox;
using TelteLor;
using TelteLor.Audio;
using TelteLor.MiniJSON;
using TelteLor.UI;
using TelteLor.Scene;

namespace GarriNex.Field
{
	public class UI_Dead : PopupPanel
	{
		/// <summary>
		/// Set by InitSingleton and reset to null in OnDestroy.
		/// </summary>
		public static UI_Dead instance = null;

		public ButtonControl btn_revive;

		public ButtonControl btn_replay;

		public ButtonControl btn_exit;

		public TextLabel		potion_count;

		public TextLabel		energy_count;

		public TextLabel desc;

		public FrameBoard frame_revive;

		public MeshSprite icon_revive;
		public TextLabel txt_revive;

		public AudioClip audio_lose;

		/// <summary>
		/// First revive potion with a nonzero count found by MakePotionList. When no potion is
		/// found it keeps its previous value, so OnBtnRevive checks revive_potion_count before
		/// using it.
		/// </summary>
		public GameItem		cur_revive_potion = null;

		/// <summary>
		/// Sum of Count over every matching stack, not the number of stacks; for example, stacks of
		/// 2 and 3 give 5.
		/// </summary>
		public int			revive_potion_count = 0;

		/// <summary>
		/// Inventory revision captured in Show and after each rebuild; Update compares it with the
		/// live value to detect inventory changes.
		/// </summary>
		int revision = 0;

		/// <summary>
		/// Character revision captured in Show; Update calls RefreshEnergy when the live value
		/// differs from it.
		/// </summary>
		int char_revision = 0;


		/// <summary>
		/// Hides the popup and registers the button handlers by method name on this GameObject, so
		/// these strings must match the handler method names below.
		/// </summary>
		void InitSingleton()
		{
			instance = this;
			gameObject.SetActive(false);
			btn_revive.SetCallback(gameObject, "OnBtnRevive");
			btn_replay.SetCallback(gameObject, "OnBtnReplay");
			btn_exit.SetCallback(gameObject, "OnBtnExit");
		}

		void OnDestroy()
		{
			instance = null;
		}

		public void MakePotionList()
		{
			GameItem[] itemList = GarriNexSandBox.instance.GetGameUserInfo().GetCurCharacter().GetInventory().GetDisplayList();
			List<GameItem> cur_potions = new List<GameItem>();
			revive_potion_count = 0;
			// Stacks with Count 0 are skipped, so they neither add to the total nor become the
			// chosen potion.
			foreach (GameItem it in itemList)
			{
				if (it.IsRevivePotion () && (it.Count != 0))
				{
					revive_potion_count += it.Count;
					cur_potions.Add (it);
				}
			}
			// Only the first stack in display-list order is chosen; with no stacks, the previous
			// choice is left in place.
			if (cur_potions.Count > 0)
			{
				cur_revive_potion = cur_potions [0];
			}
		}

		/// <summary>
		/// Switches the revive frame, icon and labels between normal and grayscale shaders and
		/// colours. When disabled, the description still names the main character if the
		/// guardian_evolve patch is applied, and otherwise shows the no-revive text.
		/// </summary>
		public void SetEnableReviveBtn(bool b)
		{
			btn_revive.btn_enable = b;
			if (b)
			{
				frame_revive.SetShader (Shader.Find("DSCommon/UI/Basic"));
				icon_revive.SetShader (Shader.Find("DSCommon/UI/Basic"));
				potion_count.SetColor (Color.white);
				txt_revive.SetColor (Color.white);
				desc.SetText (string.Format(MultiLangTable.GetString("BATTLE_DEAD_DESC"), FieldControl.instance.GetMainPC().char_data.Name));
			}
			else
			{
				frame_revive.SetShader (Shader.Find("DSCommon/UI/Grayscale"));
				icon_revive.SetShader (Shader.Find("DSCommon/UI/Grayscale"));
				potion_count.SetColor (Color.gray);
				txt_revive.SetColor (Color.gray);
				if (VersionConfig.IsPatchApplied ("guardian_evolve"))
				{
					desc.SetText (string.Format (MultiLangTable.GetString ("BATTLE_DEAD_DESC"), FieldControl.instance.GetMainPC ().char_data.Name));
				}
				else
				{
					desc.SetText (MultiLangTable.GetString ("BATTLE_DEAD_NOT_REVIVE"));
				}
			}
		}

		public void Show()
		{
			MakePotionList ();
			// Revisions are read after MakePotionList, so the first Update sees no change and does
			// not rebuild the list again.
			revision = GarriNexSandBox.instance.GetGameUserInfo().GetCurCharacter().GetInventory().revision;
			char_revision = GarriNexSandBox.instance.GetGameUserInfo().GetCurCharacter().revision;
			SetEnableReviveBtn (true);
			// Chat is moved down before the layer is raised and moved back up after this popup is
			// bound to the new layer; the matching LayerDown runs in OnFadeEnd or in the replay
			// path.
			if (GarriNex.MainUI.UI_Chat.instance)
			{
				GarriNex.MainUI.UI_Chat.instance.SetCurrentInputLayerDown ();
			}
			InputModule.LayerUp();
			BaseControl.SetInputLayer(transform, InputModule.layer);
			if (GarriNex.MainUI.UI_Chat.instance)
			{
				GarriNex.MainUI.UI_Chat.instance.SetCurrentInputLayerUp ();
			}
			// With potions, the revive button replaces replay; RefreshEnergy below can also hide
			// replay when the map costs no energy.
			if (revive_potion_count > 0)
			{
				btn_revive.gameObject.SetActive (true);
				btn_replay.gameObject.SetActive (false);
			}
			else
			{
				btn_revive.gameObject.SetActive (false);
				btn_replay.gameObject.SetActive (true);
			}

			potion_count.SetText ("x" + revive_potion_count.ToString ());

			RefreshEnergy ();

			SoundEffectModule.Play(audio_lose, 0);

			gameObject.SetActive(true);
			FadeIn();
		}

		/// <summary>
		/// Replay is offered only when the map has an energy cost and no potion exists. When energy
		/// is short, energy_count shows current/required (for example, 3 and 5 give 3/5); otherwise
		/// it shows only the cost.
		/// </summary>
		public void RefreshEnergy()
		{
			if (FieldControl.instance.GetRefMap ().play_energy > 0)
			{
				btn_replay.gameObject.SetActive (revive_potion_count <= 0);
				int cur_energy = GarriNexSandBox.instance.GetGameUserInfo ().GetCurCharacter ().Energy;
				if (cur_energy < FieldControl.instance.GetRefMap ().play_energy)
				{
					energy_count.SetText (string.Format ("{0}/{1}", cur_energy, FieldControl.instance.GetRefMap ().play_energy.ToString ()));
				}
				else
				{
					energy_count.SetText (FieldControl.instance.GetRefMap ().play_energy.ToString ());
				}
			}
			else
			{
				btn_replay.gameObject.SetActive (false);
			}
		}

		public override void Update()
		{
			base.Update();

			// Rebuilds the potion count when the inventory revision moves; the button visibility
			// set in Show is not changed here.
			if (revision != GarriNexSandBox.instance.GetGameUserInfo().GetCurCharacter().GetInventory().revision)
			{
				MakePotionList ();
				potion_count.SetText ("x" + revive_potion_count);
				revision = GarriNexSandBox.instance.GetGameUserInfo().GetCurCharacter().GetInventory().revision;
			}

			if (char_revision != GarriNexSandBox.instance.GetGameUserInfo().GetCurCharacter().revision)
			{
				RefreshEnergy ();
			}
		}

		public void Hide()
		{
			FadeOut();
		}

		/// <summary>
		/// Undoes the LayerUp from Show only after the fade-out finishes, then deactivates the
		/// panel.
		/// </summary>
		void OnFadeEnd(bool is_fade_out)
		{
			if (is_fade_out)
			{
				InputModule.LayerDown();
				gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Raises the input layer while the server request is in flight and lowers it again on both
		/// outcomes. The item_time patch selects the V1 request. Only an "ok" result fades out and
		/// reports true to FieldControl; any other result leaves the popup open.
		/// </summary>
		IEnumerator OnBtnRevive(ButtonControl b)
		{
			if (revive_potion_count <= 0)	yield break;

			InputModule.LayerUp();

			JsonDic result = new JsonDic ();
			if (VersionConfig.IsPatchApplied("item_time"))
			{
				yield return GarriNexSandBox.instance.UsePotionV1Req (cur_revive_potion.ItemUid, result);
			}
			else
			{
				yield return GarriNexSandBox.instance.UsePotionReq (cur_revive_potion.ItemUid, result);
			}
			if (result.GetString ("result") != "ok")
			{
				InputModule.LayerDown ();
				yield break;
			}
			InputModule.LayerDown ();

			FadeOut();
			FieldControl.instance.SendMessage ("OnEnd_UIDead", true);
		}

		/// <summary>
		/// If energy is below the map cost, asks the server to charge energy. On "ok" or "not yet",
		/// the returned energy is compared with the cost, and a shortage shows a popup and stops.
		/// Any other result skips that comparison and continues to the start step.
		/// </summary>
		IEnumerator OnBtnReplay(ButtonControl b)
		{
			if( GarriNexSandBox.instance.GetGameUserInfo().GetCurCharacter().Energy < FieldControl.instance.GetRefMap().play_energy )
			{
				// 에너지 부족. 충전 가능한지 체크 & 시도
				JsonDic result = new JsonDic();

				yield return GarriNexSandBox.instance.ChargeEnergyReq(result);

				if("ok" == result.GetString("result") || "not yet" == result.GetString("result"))
				{
					JsonDic chargeResult = result.GetDic("charge_result");

					int curEnergy = chargeResult.GetInt("energy");

					if(curEnergy < FieldControl.instance.GetRefMap().play_energy)
					{
						// 충전 불가. 에너지 부족 팝업
						GarriNex.Popup.UI_Popup.Spawn_NotEnoughEnergy();

						yield break;
					}
				}
			}

			// 에너지 충분. 스타트
			PlayerCharacter pc_Data = FieldControl.instance.GetMainPC().char_data;
			// Starting is refused with an alert when the display list holds more items than the
			// inventory size; the popup stays open.
			if(pc_Data.GetInventory().GetDisplayList().Length > pc_Data.InventorySize)
			{
				GarriNex.Popup.UI_Popup.Spawn_CommonAlert(MultiLangTable.GetString("SERR_START_BATTLE_NOT_ENOUGH_INVENTORY"));
			}
			else
			{
				// The input layer is lowered here because this path deactivates the panel directly
				// instead of calling FadeOut.
				InputModule.LayerDown();

				yield return FieldControl.instance.End_EndBattle (FieldControl.EndBattleType.Replay);
				gameObject.SetActive (false);
			}
		}

		/// <summary>
		/// Fades out and reports false to FieldControl; the input layer is restored later by
		/// OnFadeEnd.
		/// </summary>
		void OnBtnExit(ButtonControl b)
		{
			FadeOut();
			FieldControl.instance.SendMessage ("OnEnd_UIDead", false);
		}
	}
}
