/*
 * Shows the current target monster's name, level, HP and shield gauges, element icons and
 * status-effect icons, in either a normal layout or a boss layout that adds reserved-skill and
 * event-skill info. Each frame Update calls Check_n_Refresh, which polls FieldControl for the
 * target's BattleMonsterInfo. When the target changes, it picks the layout and icons and resets
 * revision_id; after that it redraws only when the monster's revision number changes. Touch
 * handling then runs against that layout, showing status, HP-info and boss-skill tips only while a
 * touch is held. SpawnStatusEffect separately routes an attack's status effects to this panel or
 * to the player and opponent panels.
 */
using UnityEngine;
using System.Collections.Generic;
using TelteLor;
using TelteLor.UI;
using TelteLor.Scene;
using GarriNex.SandBox;

namespace GarriNex.Field
{
	public class UI_MonsterCondition : PopupPanel
	{
		/// <summary>
		/// Set in InitSingleton and cleared in OnDestroy, so it is null whenever no live panel
		/// exists.
		/// </summary>
		static public UI_MonsterCondition instance;

		// Normal
		public Transform normal_root;
		public Transform normal_old_ui;
		public Transform normal_new_ui;

		public TextLabel monster_name;
		public TextLabel monster_level;

		public SpriteGauge hp_gauge;
		public SpriteGauge hp_gauge_new;
		public TextLabel hp_value;
		public TextLabel hp_value_new;
		public TextLabel hp_value_new_2;
		/// <summary>
		/// shield_gauge and three_gauge are both fed the shield ratio, but three_gauge is only
		/// Setup with a maximum when the target's max shield is above zero.
		/// </summary>
		public SpriteGauge shield_gauge;
		public ThreeColorGauge three_gauge;
		public TextLabel shield_value;
		public TextLabel shield_value_new;
		public TextLabel shield_value_new_2;
		/**< 3 Column 시스템 + 그림자 이미지 적용 UI */
		public Transform shield_gauge_root;
		/**< 5 Column 시스템 + 그림자 이미지 미적용 UI */
		public Transform shield_gauge_root_new;

		public UI_Status_Desc status_tip;

		// Boss
		/**< 몬스터 정보에서 스킬을 띄워주는 분기 */
		public Transform boss_root;
		public Transform boss_old_ui;

		public Transform boss_new_ui;

		public TelteLor.UI.MeshSprite boss_icon;
		public TextLabel boss_monster_name;
		public TextLabel boss_monster_level;
		public SpriteGauge boss_hp_gauge;
		public SpriteGauge boss_hp_gauge_new;
		public TextLabel boss_hp_value;
		public TextLabel boss_hp_value_new;
		public TextLabel boss_hp_value_new_2;
		public SpriteGauge boss_shield_gauge;
		public ThreeColorGauge boss_three_gauge;
		public TextLabel boss_shield_value;
		public TextLabel boss_shield_value_new;
		public TextLabel boss_shield_value_new_2;
		public UI_BossSkillTip boss_skill_tip;
		public MeshSprite boss_skill_icon;
		public TextLabel boss_skill_wait;
		public Transform boss_root_event_skill;
		public MeshSprite boss_event_skill_icon;
		public TextLabel boss_event_skill_wait;
		public Collider boss_skill_col;
		public Collider boss_special_skill_col;
		/** < 3 Column 시스템 + 그림자 이미지 미적용 UI */
		public Transform boss_shield_gauge_root;
		/** < 5 Column 시스템 + 그림자 이미지 적용 UI */
		public Transform boss_shield_gauge_root_new;
		/**< 몬스터 HP/SH 속성 표현 */
		public MeshSprite icon_shield_type;
		public MeshSprite icon_hp_type;
		public MeshSprite icon_boss_shield_type;
		public MeshSprite icon_boss_hp_type;

		public UI_StatusIcon[] status_icons;
		public UI_StatusIcon[] boss_status_icons;

		public Texture[]tex_type;//0.물1.불2.바람3.땅4.인

		public Collider col_normal_hp_info;
		public Transform normal_hp_info_root;
		public Collider col_boss_hp_info;
		public Transform boss_hp_info_root;

		public UI_StatusIcon_Effect status_icon_effect_source;
		public Transform status_effect_root;

		/// <summary>
		/// Cached target info, compared by reference with the current target's info every frame to
		/// detect a target switch.
		/// </summary>
		private BattleMonsterInfo monster_info;
		/// <summary>
		/// -1 matches no revision, so the next Check_n_Refresh redraws in full; it is set back to
		/// -1 on every target switch.
		/// </summary>
		private int revision_id = -1;

		/// <summary>
		/// Status icon under the held touch; while non-null, status_tip is open, and a touch-up
		/// closes it.
		/// </summary>
		private UI_StatusIcon cur_down;

		/// <summary>
		/// True while boss_skill_tip is open, so a tap elsewhere or a status-icon touch knows to
		/// close it.
		/// </summary>
		private bool show_boss_skill_tip = false;

		/// <summary>
		/// Chosen only when the target changes; it selects the boss or normal root, which gauges
		/// get redrawn and which icon array takes touches.
		/// </summary>
		private bool need_show_skill_desc_mob = false;

		/// <summary>
		/// Registers the singleton and starts hidden, with the normal layout active and every tip
		/// and HP-info panel closed.
		/// </summary>
		private void InitSingleton()
		{
			instance = this;
			gameObject.SetActive(false);
			status_icon_effect_source.gameObject.SetActive(false);
			// Boss
			boss_root.gameObject.SetActive(false);
			normal_root.gameObject.SetActive(true);

			status_tip.gameObject.SetActive(false);
			boss_skill_tip.gameObject.SetActive(false);

			normal_hp_info_root.gameObject.SetActive(false);
			boss_hp_info_root.gameObject.SetActive(false);
		}

		void OnDestroy()
		{
			instance = null;
		}

		public void Show()
		{
			// Calling Show again while visible and not fading out does nothing, so a fade-in already
			// under way is not restarted.
			if(gameObject.activeSelf == true && !IsFadingOut())
				return;


			// Re-enabled on each show because Process_StatusTip only reacts to these colliders
			// while their objects are active.
			col_normal_hp_info.gameObject.SetActive(true);
			col_boss_hp_info.gameObject.SetActive(true);

			gameObject.SetActive(true);


			FadeIn();
		}

		public void Hide()
		{
			// Ignored when already hidden or fading out, so a fade-out in progress is not
			// restarted.
			if(gameObject.activeSelf == false || IsFadingOut())
				return;

			FadeOut();
		}

		override public void Update()
		{
			// Refresh runs before the touch handlers so they see this frame's monster_info and
			// layout choice.
			base.Update();

			Check_n_Refresh();

			// In the boss layout, both the status tip and the boss skill tip read touches; a
			// status-icon touch closes the skill tip.
			if (need_show_skill_desc_mob == true)
			{
				Process_StatusTip(boss_status_icons);
				Process_BossSkillTip();
			}
			else
			{
				Process_StatusTip(status_icons);
			}


		}

		void OnFadeEnd(bool is_fade_out)
		{
			// Deactivating after the fade-out lets Show's activeSelf check treat the panel as
			// hidden again.
			if(is_fade_out)
			{
				gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Returns null when FieldControl has no instance or no target is selected.
		/// </summary>
		private BattleMonsterInfo GetMonsterInfo()
		{
			if(FieldControl.instance != null && FieldControl.instance.GetTargetMonster() != null)
			{
				return FieldControl.instance.GetTargetMonster().GetBattleMonsterInfo();
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Check_n_Refresh never writes boss_event_skill_wait, so this call is what fills in the
		/// event skill's remaining turns.
		/// </summary>
		public void SetEventSkillInfo(int remain_turn)
		{
			boss_event_skill_wait.SetText(remain_turn.ToString());
		}

		/// <summary>
		/// Runs in two stages. On a target switch it rebuilds the layout, shield roots and element
		/// icons. Then, when the revision differs from the one last drawn, it rewrites the gauges,
		/// texts and status icons.
		/// </summary>
		private void Check_n_Refresh()
		{
			if(monster_info != GetMonsterInfo())
			{
				monster_info = GetMonsterInfo();
				revision_id = -1;	// revision id 초기화
				// With no target, it returns before touching the layout, so the last monster's
				// widgets stay as they were.
				if (monster_info == null)
					return;

				need_show_skill_desc_mob = monster_info.ShowSkillDescMob;
				normal_root.gameObject.SetActive(!need_show_skill_desc_mob);
				boss_root.gameObject.SetActive(need_show_skill_desc_mob);


				if(need_show_skill_desc_mob == true)
				{
					boss_old_ui.gameObject.SetActive(false);
					boss_new_ui.gameObject.SetActive(true);
					// The boss portrait comes from the monster reference data's title image.
					boss_icon.SetTexture(monster_info.GetRefData()._GetTitleImageName(),AssetType.etc);

					// The new shield row appears only for shielded monsters; with a max shield of
					// 0 it is hidden and three_gauge is not set up.
					boss_shield_gauge_root_new.gameObject.SetActive(monster_info.GetMaxShield() > 0);

					// HP, SH
					if (monster_info.GetMaxShield() > 0)
					{
						boss_three_gauge.Setup(null, 0, 0, monster_info.GetMaxShield());
					}
				}
				else
				{
					normal_old_ui.gameObject.SetActive(false);
					normal_new_ui.gameObject.SetActive(true);

					shield_gauge_root_new.gameObject.SetActive(monster_info.GetMaxShield() > 0);
					// HP, SH
					if (monster_info.GetMaxShield() > 0)
					{
						three_gauge.Setup(null, 0, 0, monster_info.GetMaxShield());
					}
				}

				// 몬스터 방어 속성 표현
				icon_shield_type.gameObject.SetActive(true);
				icon_boss_shield_type.gameObject.SetActive(true);
				// ShieldSeries values 1, 2 and 3 pick tex_type slots 0, 1 and 2, value 5 picks
				// slot 3 and value 4 picks slot 4. Any other value hides both shield-type icons.
				switch(monster_info.ShieldSeries)
				{
				case 1:	// 물
					icon_shield_type.SetTexture(tex_type[0]);
					icon_boss_shield_type.SetTexture(tex_type[0]);
					break;
				case 2:	// 불
					icon_shield_type.SetTexture(tex_type[1]);
					icon_boss_shield_type.SetTexture(tex_type[1]);
					break;
				case 3:	// 바람
					icon_shield_type.SetTexture(tex_type[2]);
					icon_boss_shield_type.SetTexture(tex_type[2]);
					break;
				case 5:	// 땅
					icon_shield_type.SetTexture(tex_type[3]);
					icon_boss_shield_type.SetTexture(tex_type[3]);
					break;
				case 4:	// 빛
					icon_shield_type.SetTexture(tex_type[4]);
					icon_boss_shield_type.SetTexture(tex_type[4]);
					break;
				default:
					icon_shield_type.gameObject.SetActive(false);
					icon_boss_shield_type.gameObject.SetActive(false);
					break;
				}

				// 몬스터 HP 속성 표현
				icon_hp_type.gameObject.SetActive(true);
				icon_boss_hp_type.gameObject.SetActive(true);
				// HpSeries uses the same value-to-slot mapping as ShieldSeries, and hides both
				// HP-type icons for unlisted values.
				switch(monster_info.HpSeries)
				{
				case 1:	// 물
					icon_hp_type.SetTexture(tex_type[0]);
					icon_boss_hp_type.SetTexture(tex_type[0]);
					break;
				case 2:	// 불
					icon_hp_type.SetTexture(tex_type[1]);
					icon_boss_hp_type.SetTexture(tex_type[1]);
					break;
				case 3:	// 바람
					icon_hp_type.SetTexture(tex_type[2]);
					icon_boss_hp_type.SetTexture(tex_type[2]);
					break;
				case 5:	// 땅
					icon_hp_type.SetTexture(tex_type[3]);
					icon_boss_hp_type.SetTexture(tex_type[3]);
					break;
				case 4:	// 빛
					icon_hp_type.SetTexture(tex_type[4]);
					icon_boss_hp_type.SetTexture(tex_type[4]);
					break;
				default:
					icon_hp_type.gameObject.SetActive(false);
					icon_boss_hp_type.gameObject.SetActive(false);
					break;
				}

				// The event-skill row is shown only when the "new_challenge_mode" patch flag is
				// applied and the monster has an EventSkill; otherwise it is hidden.
				if (VersionConfig.IsPatchApplied ("new_challenge_mode"))
				{
					if (monster_info.EventSkill != null) {
						boss_root_event_skill.gameObject.SetActive (true);
						boss_event_skill_icon.SetTexture (monster_info.EventSkill.GetIconTexturePath(), AssetType.etc);
					} else {
						boss_root_event_skill.gameObject.SetActive (false);
					}
				}
				else
				{
					if (boss_root_event_skill != null)
						boss_root_event_skill.gameObject.SetActive (false);
				}
			}

			if (monster_info == null)
				return;

			// Redraw gate: a stored revision of 7 against a current revision of 7 skips all widget
			// writes this frame, while a target switch (-1) always draws once.
			if (revision_id == monster_info.revision)
				return;
			revision_id = monster_info.revision;

			float percent = 0;

			if (need_show_skill_desc_mob == true)
			{
				boss_hp_gauge.SetGauge(monster_info.GetHpRatio());
				boss_hp_gauge_new.SetGauge(monster_info.GetHpRatio());
				// If GetHpRatio returns 0.4567, percent becomes 45.67 and "F1" prints "45.7",
				// giving text like "1,234 / 2,702 (45.7%)"; the digit grouping of "N0" follows the
				// current culture.
				percent = monster_info.GetHpRatio() * 100;
				boss_hp_value.SetText(monster_info.Hp.ToString("N0") + "/" + monster_info.GetMaxHp().ToString("N0")); 
				boss_hp_value_new.SetText(string.Format("{0} / {1} ({2}%)", monster_info.Hp.ToString ("N0"), monster_info.GetMaxHp().ToString ("N0"), percent.ToString ("F1")));
				boss_hp_value_new_2.SetText(monster_info.Hp.ToString ("N0"));
				boss_shield_gauge.SetGauge(monster_info.GetShieldRatio());
				boss_three_gauge.SetGauge(monster_info.GetShieldRatio());
				percent = monster_info.GetShieldRatio() * 100;
				boss_shield_value.SetText(monster_info.Shield.ToString("N0") + "/" + monster_info.GetMaxShield().ToString("N0"));
				// With no max shield, the new shield texts are blanked, while the older
				// shield_value label still shows "0/0".
				if (monster_info.GetMaxShield() > 0)
				{
					boss_shield_value_new.SetText(string.Format("{0} / {1} ({2}%)", monster_info.Shield.ToString ("N0"), monster_info.GetMaxShield ().ToString ("N0"), percent.ToString ("F1")));
					boss_shield_value_new_2.SetText(monster_info.Shield.ToString("N0"));
				}
				else
				{
					boss_shield_value_new.SetText (string.Empty);
					boss_shield_value_new_2.SetText(string.Empty);
				}
				boss_monster_name.SetText(monster_info.GetName());
				boss_monster_level.SetText(monster_info.GetLevelText());
				// The reserved-skill icon is hidden when its texture path is null or empty.
				if(string.IsNullOrEmpty(monster_info.GetReservedSkill().GetIconTexturePath()))
				{
					boss_skill_icon.gameObject.SetActive(false);
				}
				else
				{
					boss_skill_icon.gameObject.SetActive(true);
					boss_skill_icon.SetTexture(monster_info.GetReservedSkill().GetIconTexturePath(), AssetType.etc);
				}
				boss_skill_wait.SetText(monster_info.RemainAttackTurn.ToString());
			}
			else
			{
				hp_gauge.SetGauge(monster_info.GetHpRatio());
				hp_gauge_new.SetGauge(monster_info.GetHpRatio());
				percent = monster_info.GetHpRatio() * 100;
				hp_value.SetText(monster_info.Hp.ToString("N0") + "/" + monster_info.GetMaxHp().ToString("N0"));
				hp_value_new.SetText(string.Format("{0} / {1} ({2}%)", monster_info.Hp.ToString("N0"), monster_info.GetMaxHp().ToString("N0"), percent.ToString("F1")));
				hp_value_new_2.SetText(monster_info.Hp.ToString("N0"));
				shield_gauge.SetGauge(monster_info.GetShieldRatio());
				three_gauge.SetGauge(monster_info.GetShieldRatio());
				percent = monster_info.GetShieldRatio() * 100;
				shield_value.SetText(monster_info.Shield.ToString("N0") + "/" + monster_info.GetMaxShield().ToString("N0"));
				if (monster_info.GetMaxShield() > 0)
				{
					shield_value_new.SetText(string.Format("{0} / {1} ({2}%)", monster_info.Shield.ToString("N0"), monster_info.GetMaxShield().ToString("N0"), percent.ToString("F1")));
					shield_value_new_2.SetText(monster_info.Shield.ToString("N0"));
				}
				else
				{
					shield_value_new.SetText(string.Empty);
					shield_value_new_2.SetText(string.Empty);
				}
				monster_name.SetText(monster_info.GetName());
				monster_level.SetText(monster_info.GetLevelText());
			}


			// Effects are fetched only on a redraw, so icon contents change only when the revision
			// changes.
			StatusEffectResult[] status_effects = monster_info.StatusEffects.GetDisplayStatusEffectList(true);

			if (need_show_skill_desc_mob == true)
			{
				// Slots past the end of the effect list are cleared with null; for example, 5
				// icons and 3 effects fill slots 0 to 2 and clear 3 and 4. Effects beyond the icon
				// count are not displayed.
				for(int i = 0; i < boss_status_icons.Length; ++i)
				{
					if (i >= status_effects.Length)
					{
						boss_status_icons[i].Setup(null);
					}
					else
					{
						boss_status_icons[i].Setup(status_effects[i]);
					}
				}
			}
			else
			{
				for(int i = 0; i < status_icons.Length; ++i)
				{
					if (i >= status_effects.Length)
					{
						status_icons[i].Setup(null);
					}
					else
					{
						status_icons[i].Setup(status_effects[i]);
					}
				}
			}
		}

		/// <summary>
		/// Collects the status effects carried by every sub-result of one attack, splitting them by
		/// whether the target shares the attacker's ObjGroup. Each list keeps at most one effect
		/// per type, the first one met.
		/// </summary>
		public void SpawnStatusEffect(AttackResult attack_result)
		{
			List<StatusEffectResult> plus_list = new List<StatusEffectResult>();
			List<StatusEffectResult> minus_list = new List<StatusEffectResult>();

			foreach(AttackResultSub sub in attack_result.attack_results.Values)
			{
				if (sub == null)
				{
					continue;
				}
				if (sub.v != null && sub.v.target_obj != null)
				{
					// Missed and invincible hits are filtered only on the v side; the a side's
					// effects are collected unconditionally.
					if (sub.v.Missed)
					{
						continue;
					}
					if (sub.v.Invincible)
					{
						continue;
					}
					foreach(StatusEffectResult ser in sub.v.StatusEffect)
					{
						if (attack_result.attacker.ObjGroup == sub.v.target_obj.ObjGroup)
						{
							if (plus_list.Find(x=>x.type == ser.type) == null)
							{
								plus_list.Add(ser);
							}
						}
						else
						{
							if (minus_list.Find(x=>x.type == ser.type) == null)
							{
								minus_list.Add(ser);
							}
						}
					}
				}
				if (sub.a != null && sub.a.target_obj != null)
				{
					foreach(StatusEffectResult ser in sub.a.StatusEffect)
					{
						if (attack_result.attacker.ObjGroup == sub.a.target_obj.ObjGroup)
						{
							if (plus_list.Find(x=>x.type == ser.type) == null)
							{
								plus_list.Add(ser);
							}
						}
						else
						{
							if (minus_list.Find(x=>x.type == ser.type) == null)
							{
								minus_list.Add(ser);
							}
						}
					}
				}
			}

			int y_index = 0;

			// With an attacker in group "A", same-group effects go to the player panel and
			// other-group effects go to the opponent PC panel in PVP, or to this monster panel
			// otherwise. With any other attacker group the lists swap roles.
			if (attack_result.attacker.ObjGroup == "A")
			{
				y_index = 0;
				UI_FieldCondition.instance.SpawnStatusEffect(plus_list, y_index);
				if (FieldControl.instance.GetBattleMode() == FieldBattleMode.PVP)
				{
					y_index = 0;
					UI_FieldCondition_OpponentPC.instance_opponent_pc.SpawnStatusEffect(minus_list, y_index);
				}
				else
				{
					y_index = 0;
					SpawnStatusEffect(minus_list, y_index);
				}
			}
			else
			{
				y_index = 0;
				UI_FieldCondition.instance.SpawnStatusEffect(minus_list, y_index);
				if (FieldControl.instance.GetBattleMode() == FieldBattleMode.PVP)
				{
					y_index = 0;
					UI_FieldCondition_OpponentPC.instance_opponent_pc.SpawnStatusEffect(plus_list, y_index);
				}
				else
				{
					y_index = 0;
					SpawnStatusEffect(plus_list, y_index);
				}
			}
		}

		/// <summary>
		/// Spawns one pooled copy of status_icon_effect_source under status_effect_root per effect,
		/// giving each a consecutive index from the starting one, and returns the next free index.
		/// An empty list spawns nothing and returns index unchanged.
		/// </summary>
		public int SpawnStatusEffect(List<StatusEffectResult> effect_list, int index)
		{
			foreach(StatusEffectResult ser in effect_list)
			{
				UnityEngine.Transform tr = Pool.Spawn(status_icon_effect_source.transform);
				tr.gameObject.SetActive(true);
				ChildAttachData.AttachToParent(status_effect_root, tr);
				UI_StatusIcon_Effect uise = tr.GetComponent<UI_StatusIcon_Effect>();

				uise.Setup(ser, index);
				++index;
			}

			return index;
		}

		/// <summary>
		/// 보스 스킬 설명 창 보여줌
		/// </summary>
		private void Process_BossSkillTip()
		{
			TouchData td = null;

			// A touch-down on boss_skill_col opens the reserved skill's tip. A touch-down on
			// boss_special_skill_col opens the event skill's tip, but only if there is one.
			td = InputModule.SingleTouchDown();
			if (td != null)
			{
				Collider hit_collider = InputModule.HitCollider(td.pos);
				if (hit_collider == boss_skill_col)
				{
					boss_skill_tip.Show(monster_info.GetReservedSkill().skill_active);
					show_boss_skill_tip = true;
				}
				else if (hit_collider == boss_special_skill_col)
				{
					if (monster_info.EventSkill != null )
					{
						boss_skill_tip.Show(monster_info.EventSkill.GetSkillActive());
						show_boss_skill_tip = true;
					}
				}
				else
				{
					// A touch-down anywhere else closes an open skill tip.
					if (show_boss_skill_tip == true)
					{
						boss_skill_tip.Hide();
						show_boss_skill_tip = false;
					}
				}
			}

			// Any touch-up also closes it, so the skill tip stays up only while the touch is held.
			td = InputModule.SingleTouchUp();
			if (td != null && show_boss_skill_tip == true)
			{
				boss_skill_tip.Hide();
				show_boss_skill_tip = false;
			}
		}

		/// <summary>
		/// 상태이상 표시 창을 보여줌
		/// </summary>
		private void Process_StatusTip(UI_StatusIcon[] s_icons)
		{
			TouchData td = null;

			td = InputModule.SingleTouchDown();
			if (td != null)
			{
				Collider hit_collider = InputModule.HitCollider(td.pos);

				// HP-info panels open only when their collider object is active and was hit, and
				// close on the next touch-up.
				if (col_normal_hp_info.gameObject.activeSelf == true)
				{
					if (col_normal_hp_info == hit_collider)
					{
						normal_hp_info_root.gameObject.SetActive(true);
					}
				}

				if (col_boss_hp_info.gameObject.activeSelf == true)
				{
					if (col_boss_hp_info == hit_collider)
					{
						boss_hp_info_root.gameObject.SetActive(true);
					}
				}

				// The first icon whose collider was hit wins; opening its tip closes the boss
				// skill tip so that only one tip is shown.
				foreach(UI_StatusIcon u in s_icons)
				{
					if (u.col == hit_collider)
					{
						if (show_boss_skill_tip == true)
						{
							boss_skill_tip.Hide();
							show_boss_skill_tip = false;
						}
						cur_down = u;
						status_tip.Show(u);
						break;
					}
				}
			}

			// Dragging onto a different status icon switches the tip to it. Dragging off all icons
			// leaves the current tip open until touch-up.
			td = InputModule.SingleTouchMove();
			if (td != null)
			{
				Collider hit_collider = InputModule.HitCollider(td.pos);

				UI_StatusIcon temp_down = null;
				foreach(UI_StatusIcon u in s_icons)
				{
					if (u.col == hit_collider)
					{
						temp_down = u;
						break;
					}
				}

				if (temp_down != null && cur_down != temp_down)
				{
					if (show_boss_skill_tip == true)
					{
						boss_skill_tip.Hide();
						show_boss_skill_tip = false;
					}
					cur_down = temp_down;
					status_tip.Show(temp_down);
					cur_down = temp_down;
				}
			}

			// Touch-up closes whatever HP-info panel and status tip the held touch opened.
			td = InputModule.SingleTouchUp();
			if (td != null)
			{
				if (normal_hp_info_root.gameObject.activeSelf == true)
				{
					normal_hp_info_root.gameObject.SetActive(false);
				}

				if (boss_hp_info_root.gameObject.activeSelf == true)
				{
					boss_hp_info_root.gameObject.SetActive(false);
				}

				if (cur_down != null)
				{
					status_tip.Hide();
					cur_down = null;
				}
			}
		}
	}
}
