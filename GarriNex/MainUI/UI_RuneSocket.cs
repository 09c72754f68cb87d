/*
 * Runs a popup that adds a rune socket to a guardian by using up a second guardian as material.
 * The singleton is built lazily from a prefab, attached to the camera and set up through
 * SendMessage, which wires the buttons and hides the panel. A caller first sets the target
 * guardian, which fills GuardianBaseInfo and picks the first locked slot as the target. It then
 * sets the material guardian, which works out the grade-based gold cost and enables the enchant
 * button only when the user's gold covers it. Pressing enchant sends a server request, plays timed
 * effects and refreshes the slots, then either closes the popup or targets the next locked slot.
 */
using UnityEngine;
using System;
using System.Collections;
using GarriNex.SandBox;
using TelteLor;
using TelteLor.UI;
using TelteLor.Scene;
using GarriNex.Effect;

namespace GarriNex.MainUI
{
	public class UI_RuneSocket : PopupPanel
	{
		#region Singleton

		private static UI_RuneSocket _instance = null;
		/// <summary>
		/// On first access this instantiates the ui/UI_Rune_Socket prefab; if the prefab has no
		/// UI_RuneSocket component, _instance stays null and the next access instantiates the
		/// prefab again.
		/// </summary>
		public static UI_RuneSocket instance
		{
			get
			{
				if (_instance == null)
				{
					GameObject res = Instantiate(Resources.Load("ui/UI_Rune_Socket", typeof(GameObject))) as GameObject;

					_instance = res.GetComponent<UI_RuneSocket>();

					if (_instance != null)
					{
						MainUI_AttachData.AttachToCamera(_instance);
						res.SetActive(true);
						_instance.SendMessage("InitSingleton");
					}
				}

				return _instance;
			}
		}

		/// <summary>
		/// Checks for an existing instance without triggering the lazy instantiation in instance.
		/// </summary>
		public static bool IsValidInstance()
		{
			return (_instance != null);
		}

		#endregion Singleton

		/// <summary>
		/// Serializable so its widget references can be assigned in the inspector; it holds the
		/// target guardian's labels and socket slot views and tracks which slot will be unlocked
		/// next.
		/// </summary>
		[Serializable]
		public class GuardianBaseInfo
		{
			public TextLabel txt_name;
			public MeshSpriteArray star;			
			public TextLabel txt_level;
			public SpriteGauge exp_gauge;
			public TextLabel txt_enchant;
			public MeshSprite ms_guardian_type;
			public TextLabel txt_guardian_type;
			public TextLabel txt_force;
			public TextLabel txt_shield;
			public TextLabel txt_force_add;
			public TextLabel txt_shield_add;
			public TextLabel txt_cost;

			public Transform root_socket_slot;
			public Vector3[] pos_root;
			public UI_Guardian_Item[] base_socket_slots;
			public Transform[] target_slot_select;
			public Transform[] focuss_pivot;
			public Texture tex_lock_slot;
			public Texture tex_empty_slot;
			public TextLabel txt_target_slot;
			/// <summary>
			/// 1-based slot number of the first locked slot found by RefreshSlots, or -1 when no
			/// slot is locked.
			/// </summary>
			public int target_slot = -1;

			public Guardian guardian;
			/// <summary>
			/// Cached from GetMaxEquipSlot on each refresh; OnBtnEnchant reads it to decide whether
			/// any slot is still left to unlock.
			/// </summary>
			public short max_slot;

			/// <summary>
			/// Activates one view per equip slot up to max_slot and hides the rest: locked slots
			/// get the lock texture, open empty slots the empty texture, and filled slots their
			/// item. For example, max 3 with slot 2 locked leaves views 0 to 2 active, sets
			/// target_slot to 2 and positions the row at pos_root[2].
			/// </summary>
			public void RefreshSlots()
			{
				target_slot = -1;
				max_slot = guardian.GetMaxEquipSlot();

				short limit = 0;
				for(; limit < max_slot; ++limit)
				{
					base_socket_slots[limit].gameObject.SetActive(true);
					// Slot numbers are 1-based, while the view array is 0-based.
					short slot_no = (short)(limit + 1);
					if ( max_slot < slot_no ) 
					{
						base_socket_slots[limit].Init();
						base_socket_slots[limit].board.SetTexture(tex_lock_slot);
						continue;
					}

					if (guardian.IsLockEquipItemSlot(slot_no) == true)
					{
						base_socket_slots[limit].Init();
						base_socket_slots[limit].board.SetTexture(tex_lock_slot);
						// Only the first locked slot becomes the target.
						if ( target_slot == -1) target_slot = slot_no;
					}
					else 
					{
						GameItem item = guardian.GetEquipedItem(slot_no);
						if (item == null)
						{
							base_socket_slots[limit].Init();
							base_socket_slots[limit].board.SetTexture(tex_empty_slot);
							continue;
						}

						base_socket_slots[limit].Setup(item);
					}
				}

				for(; limit < base_socket_slots.Length; ++limit)
					base_socket_slots[limit].gameObject.SetActive(false);

				// pos_root is indexed by slot count minus one, so it needs an entry for every
				// possible max_slot.
				root_socket_slot.localPosition = pos_root[max_slot-1];

				if (target_slot != -1)
					txt_target_slot.SetText(string.Format(TelteLor.UI.MultiLangTable.GetString("POPUP_RUNE_SOCKET_SOCKET_TARGET"), GameItem.GetRuneSlotNameString((byte)target_slot)));
				else
					txt_target_slot.SetText(string.Empty);
			}

			public void Setup(Guardian g)
			{
				// Clears every focus marker before SetTargetGuardian can start a new one.
				foreach(Transform t in target_slot_select) t.gameObject.SetActive(false);

				guardian = g;
				txt_name.SetText(guardian.GetName());
				star.Setup( g.GetGrade() );
				txt_level.SetText(string.Format(TelteLor.UI.MultiLangTable.GetString("GUARDIAN_DESC_LEVEL"), g.Level, g.MaxLevel));
				txt_enchant.SetText(string.Format("+{0}", g.EnchantedLevel)); 
				ms_guardian_type.SetTexture(g.GetTypeTextureName(),AssetType.etc);
				txt_guardian_type.SetText(Guardian.GetGuardianTypeName(g.GetGuardianType()));
				txt_force.SetText( g.GetGuardianBaseAttack().ToString("N0") );
				// The add labels show only the bonus above the base stats.
				txt_force_add.SetText( (g.GetGuardianAttack()-g.GetGuardianBaseAttack()).ToString("N0") );
				txt_shield.SetText( g.GetGuardianBaseShield().ToString("N0") );
				txt_shield_add.SetText( (g.GetGuardianShield()-g.GetGuardianBaseShield()).ToString("N0") );
				txt_cost.SetText( g.GetCost().ToString("N0") );

				int type = (int)RefGuardian.GetInstance()._table_data[guardian.RefId].garrinex_type;
				if ( g.MaxLevel > g.Level )
				{
					// Curve keys are "type:level", and the gauge shows progress within the current
					// level. For example, level 5 needing 1000, level 6 needing 1600 and exp 1300
					// give (1300-1000)/(1600-1000) = 0.5.
					string key = string.Format("{0}:{1}", type, g.Level );
					string next_key = string.Format("{0}:{1}", type, g.Level+1 );
					long require = RefGuardianGarrinexCurve.GetInstance()._table_data[key].require_exp;
			        long require_next = RefGuardianGarrinexCurve.GetInstance()._table_data[next_key].require_exp;
			        require_next -= require;
					require = g.Exp - require;
			        float ratio = (float)require/(float)require_next;
			        // Clamped at zero when exp is below the current level's threshold.
			        if (ratio < 0f) ratio = 0f;
			        exp_gauge.SetGaugeNow(ratio);
				}
				else
				{
					// At max level the gauge is shown full.
					exp_gauge.SetGaugeNow(1f);
				}

				RefreshSlots();
			}
		}

		public GuardianBaseInfo target_info;
		public UI_Guardian_Item mat_slot;
		public Texture tex_mat_init;
		public ButtonControl btn_enchant;
		public ButtonControl btn_cancel;
		public ButtonControl btn_help;
		public FrameBoard board_enchant;
		public Transform effect_mat;
		public Transform root_cost;
		public Transform root_desc;
		public TextLabel txt_cost;
		/// <summary>
		/// Set by SetMatguardian from the target's grade record; stays 0 when that record is
		/// missing.
		/// </summary>
		public long cost;

		/// <summary>
		/// Phase value that SetTargetGuardian, SetReadyMaterial and SetReadyTarget switch between.
		/// </summary>
		public UI_GuardianEnchant.EnchantStep step = UI_GuardianEnchant.EnchantStep.ReadyTarget;

		#region 외부에서 호출
		/// <summary>
		/// Reached through SendMessage from instance. The callbacks are registered by method name,
		/// so renaming OnBtnEnchant, OnBtnCancel or OnBtnHelp breaks them. The back button is
		/// mapped to cancel.
		/// </summary>
		void InitSingleton()
		{
			btn_enchant.SetCallback(gameObject, "OnBtnEnchant");
			btn_cancel.SetCallback(gameObject, "OnBtnCancel");
			btn_help.SetCallback(gameObject, "OnBtnHelp");
			synced_back_button = btn_cancel;
			gameObject.SetActive(false);
		}

		public void Show()
		{
			// Returns early when already shown, so a second Show doesn't reset the chosen
			// material.
			if (this.gameObject.activeSelf == true) return;

			// layer management,
			TelteLor.UI.BaseControl.SetInputLayer(this.transform, TelteLor.InputModule.layer);

			gameObject.SetActive(true);

			// Empties the material slot and greys out enchant until SetMatguardian chooses a
			// material.
			mat_slot.Init();
			mat_slot.board.SetTexture(tex_mat_init);
			btn_enchant.btn_enable = false;
			board_enchant.SetShader( Shader.Find("DSCommon/UI/Grayscale") );
			FadeIn();
		}

		public void Hide()
		{
			if (this.gameObject.activeSelf == false) return;
			// Hide only starts the fade; OnFadeEnd deactivates the object once the fade-out ends.
			FadeOut();
		}

		void OnFadeEnd(bool is_fade_out)
		{
			if (is_fade_out == true)
			{
				gameObject.SetActive(false);
			}
		}
		#endregion 외부에서 호출

		/// <summary>
		/// Spawns the focus effect at the slot pivot, then shows the selection marker 0.2 s later;
		/// ui_index is 0-based.
		/// </summary>
		IEnumerator _FocussTargetSlot(int ui_index)
		{
			Transform target_tr = target_info.focuss_pivot[ui_index].transform;
			Effect_BasicParam.Spawn("ui_selectrune_focus", AssetType.etc, target_tr, target_tr, null);

			yield return new WaitForSeconds(0.2f);

			target_info.target_slot_select[ui_index].gameObject.SetActive(true);
		}

		public void SetTargetGuardian(Guardian g)
		{
			target_info.Setup( g );

			// Turns the 1-based target_slot into a view index; the focus runs only when the slot
			// number is above 1 and fits the view array.
			if (target_info.target_slot > 1 && target_info.target_slot <= target_info.base_socket_slots.Length )
			{
				StartCoroutine(_FocussTargetSlot(target_info.target_slot-1));
			}

			root_cost.gameObject.SetActive(false);
			root_desc.gameObject.SetActive(true);
			step = UI_GuardianEnchant.EnchantStep.ReadyTarget;

			UI_GuardianBox.instance.SetShowType(UI_GuardianBox.ShowType.RuneSocket);
		}

		public void SetMatguardian( Guardian g )
		{
			// Calls SetUseMatarialGuardian with true for the material already placed and false for
			// the new one, so the box follows a swap of material.
			if (mat_slot.GetGuardian() != null) UI_GuardianBox.instance.SetUseMatarialGuardian(mat_slot.GetGuardian(), true);
			mat_slot.Setup(g);
			UI_GuardianBox.instance.SetUseMatarialGuardian(g, false);

			cost = 0;
			// If there is no grade record, cost stays 0 and a dash is shown, and a cost of 0
			// passes the gold check below.
			RefGuardianGradeInfo.RefGuardianGradeInfo_Record guardian_grade_record = RefGuardianGradeInfo.instance.Get((byte)target_info.guardian.GetGrade());
			if (guardian_grade_record != null)
			{
				cost = (long)guardian_grade_record.extend_rune_slot_cost;
				txt_cost.SetText( cost.ToString("N0") );
			}
			else
			{
				txt_cost.SetText( "- " );
			}
			// Enchant is enabled only when cost is at most the user's gold; a cost of 5000 with
			// 4000 gold stays grey.
			if ( cost > GarriNexSandBox.instance.GetGameUserInfo().Gold )
			{
				btn_enchant.btn_enable = false;
				board_enchant.SetShader( Shader.Find("DSCommon/UI/Grayscale") );
			}
			else
			{
				btn_enchant.btn_enable = true;
				board_enchant.SetShader( Shader.Find("DSCommon/UI/Basic") );
			}

			root_cost.gameObject.SetActive(true);
			root_desc.gameObject.SetActive(false);		
		}

		public void SetReadyMaterial()
		{
			step = UI_GuardianEnchant.EnchantStep.ReadyMaterial;
		}

		public void SetReadyTarget()
		{
			step = UI_GuardianEnchant.EnchantStep.ReadyTarget;
		}
		#region button click

		/// <summary>
		/// Closes this popup and reopens the rune menu for the same target guardian in the guardian
		/// box.
		/// </summary>
		void OnBtnCancel(ButtonControl b)
		{
			Hide();
			UI_GuardianBox.instance.RuneMenuOpen(target_info.guardian);
		}

		void OnBtnHelp(ButtonControl b)
		{
			UI_ContentsGuide.instance.ShowDirectGuide(Guide.CONTENT_ID.CONST_GUARDIAN, Guide.CONTENT_SUB.RUNE, 0, 0);
		}

		/// <summary>
		/// Coroutine; the input layer raised here is lowered on both the success path and the
		/// failure path.
		/// </summary>
		IEnumerator OnBtnEnchant(ButtonControl b)
		{
			InputModule.LayerUp();

			Guardian mat_guardian = mat_slot.GetGuardian();
			// Names and type are read before the request, so the analytics events can still use
			// them after it completes.
			string target_g_name = target_info.guardian.GetName_en();
			string mat_g_name = mat_guardian.GetName_en();
			int mat_g_type = mat_guardian.GetGuardianType();
			TelteLor.MiniJSON.JsonDic jsond = new TelteLor.MiniJSON.JsonDic();
			// Waits for the server call, which fills jsond; its "result" is "ok" on success or
			// otherwise an error string.
			yield return GarriNexSandBox.instance.ExtendRuneSocketReq(target_info.guardian.GuardianUid, mat_guardian.GuardianUid, jsond);

			string err_string = jsond.GetString("result");
			if (err_string == "ok")
			{
				// 성공
				btn_enchant.btn_enable = false;
				board_enchant.SetShader( Shader.Find("DSCommon/UI/Grayscale") );

				GA_GarriNexEvent.WriteEvent_RuneSocket(target_g_name, mat_g_name);
				GA_GarriNexEvent.WriteEvent_DiscardedGuardian(mat_g_name, mat_g_type, DiscardWhy._Material_Rune);

				// Picks the effect from the new slot count: 2 gives one effect, 3 chooses by
				// target_slot, and any other count spawns none.
				switch (target_info.guardian.GetMaxEquipSlot())
				{
				case 2:
					Effect_BasicParam.Spawn("ui_rune_createlight_slot01_02", AssetType.etc, effect_mat, effect_mat, null);
					break;
				case 3:
					if (target_info.target_slot == 2)
						Effect_BasicParam.Spawn("ui_rune_createlight_slot01", AssetType.etc, effect_mat, effect_mat, null);
					else
						Effect_BasicParam.Spawn("ui_rune_createlight_slot02", AssetType.etc, effect_mat, effect_mat, null);
					break;
				}

				// Steps one second apart: clear the material slot, redraw the target slot's view
				// with the lock texture, then RefreshSlots shows the server-updated state.
				yield return new WaitForSeconds(1.0f);

				mat_slot.Init();
				mat_slot.board.SetTexture(tex_mat_init);

				yield return new WaitForSeconds(1.0f);

				target_info.base_socket_slots[target_info.target_slot-1].Init();
				target_info.base_socket_slots[target_info.target_slot-1].board.SetTexture(target_info.tex_lock_slot);

				yield return new WaitForSeconds(1.0f);

				target_info.RefreshSlots();
			}
			else
			{
				// On failure, input is restored before the cancel and the error popup.
				InputModule.LayerDown();

				OnBtnCancel(b);
				GarriNex.Popup.UI_Popup.Spawn_CommonSendReqError(err_string);
				yield break;
			}

			InputModule.LayerDown();

			// Uses the max_slot refreshed above: if the last slot is no longer locked, the popup
			// closes after 2 s; otherwise it targets the same guardian again for its next locked
			// slot.
			if ( target_info.guardian.IsLockEquipItemSlot(target_info.max_slot) == false )
			{
				yield return new WaitForSeconds(2.0f);				
				OnBtnCancel(b);
				yield break;
			}

			SetTargetGuardian(target_info.guardian);
		}
		#endregion
	}

}
