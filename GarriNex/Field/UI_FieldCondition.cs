/*
 * Drives the in-battle status display for the field's player character: name, level, HP and
 * guardian shield gauges, status effect icons with touch tooltips, PVP round wins and a help tip.
 * Update re-reads the character from FieldControl each frame. It redraws the info and icons only
 * when the character's revision or its status-effect revision changes, and stored revision ids of
 * -1 force the first redraw. The three-part shield gauge is built from a leader and two sub
 * guardians, taken from the character or, while the cinema intro is active, from the intro's
 * guardians. When the gauge's current type changes, a break effect coroutine plays before the
 * shield type icon is switched.
 */
using UnityEngine;
using System.Collections;

using GarriNex;
using GarriNex.SandBox;
using GarriNex.Effect;
using TelteLor;
using TelteLor.Scene;
using TelteLor.UI;


namespace GarriNex.Field
{
	public class UI_FieldCondition : PopupPanel
	{
		public static UI_FieldCondition instance = null;

		// 캐릭터 정보, 실드 게이지
		public MeshSprite char_icon;

		public TextLabel char_name;

		public TextLabel char_level;

		public SpriteGauge hp_gauge;

		public SpriteGauge shield_gauge;

		public ThreeColorGauge three_gauge;

		public SpriteGauge hp_gauge_new;

		public TextLabel hp_value;

		public TextLabel hp_value_new;

		public TextLabel hp_value_new_2;

		public TextLabel shield_value;

		public TextLabel shield_value_new;

		public TextLabel shield_value_new_2;

		// 돕기 아이콘 정보
		public Transform friend_root;

		public MeshSprite friend_icon;

		public TextLabel friend_name;

		public TextLabel friend_level;

		// 상태 아이콘 정보
		public UI_Status_Desc status_tip;

		public Texture[] class_icons;

		public Texture[] type_icons;

		public UI_StatusIcon[] status_icons;

		public UI_StatusIcon_Effect status_icon_effect_source;

		public Transform status_effect_root;

		public Transform shield_gauge_root;
		public Transform shield_gauge_root_new;
		public Transform tr_ui_old;
		public Transform tr_ui_new;

		public Transform pvp_count_root;
		public MeshSprite[] pvp_wins;
		public Texture[] pvp_light_tex;

		public MeshSprite icon_shield_type;
		public MeshSprite icon_hp_type;

		public GameObject[] effect_type_keep;
		public Effect_BasicParam effect_type_break;
		public Collider col_hp_info;
		public Transform hp_info_root;
		public ButtonControl btn_help;
		public Transform help_tip_root;

		/// <summary>
		/// Character currently shown; UpdateCharData replaces it when FieldControl's PC data
		/// changes and resets char_revision_id at the same time.
		/// </summary>
		protected PlayerCharacter cur_char = null;
		/// <summary>
		/// Starts at -1 and is set back to -1 when the character changes, so the next Update
		/// redraws the info.
		/// </summary>
		protected int char_revision_id = -1;

		/// <summary>
		/// Status icon whose tooltip is open for the current touch; null when no touch has opened
		/// one.
		/// </summary>
		protected UI_StatusIcon cur_down = null;

		protected int status_revision_id = -1;

		/// <summary>
		/// Shield type the icon currently shows. UpdateCharInfo compares it with the gauge's type
		/// to start the break effect, and StartBreakEffect updates it once the effect ends.
		/// </summary>
		protected byte current_gauge_type = 0;

		/// <summary>
		/// Round count last drawn; UpdatePVPCount redraws the win lights only when FieldControl's
		/// round count differs from it.
		/// </summary>
		protected int last_pvp_round_count = -1;

		protected Effect_BasicParam type_keep_effect = null;

		/// <summary>
		/// True while StartBreakEffect runs, so type changes detected meanwhile do not start a
		/// second effect.
		/// </summary>
		protected bool process_effect = false;
		/// <summary>
		/// Hides the panel, the status tooltip, the HP info and the effect template, and wires the
		/// help button when one is assigned.
		/// </summary>
		public virtual void InitSingleton()
		{
			instance = this;

			status_icon_effect_source.gameObject.SetActive(false);
			gameObject.SetActive(false);
			status_tip.gameObject.SetActive(false);
			hp_info_root.gameObject.SetActive (false);

			if (btn_help != null)
			{
				btn_help.SetCallback (gameObject, "OnBtnHelptip");
				btn_help.gameObject.SetActive (true);
			}
		}

		public virtual void OnDestroy()
		{
			instance = null;
			cur_char = null;
		}

		public void Show()
		{
			gameObject.SetActive(true);

			// Clears any kept shield-type effects left from an earlier showing before the gauge is
			// rebuilt.
			for (int i = 0; i < effect_type_keep.Length; ++i)
			{
				effect_type_keep [i].gameObject.SetActive (false);
			}

			if (help_tip_root != null)
			{
				help_tip_root.gameObject.SetActive (false);
			}

			FadeIn();

			if (GarriNex.MainUI.UI_Chat.instance != null)
			{
				GarriNex.MainUI.UI_Chat.instance.SetScenePos ();
				GarriNex.MainUI.UI_Chat.instance.ShowLineGroup (true);
			}

			// The PVP win row is shown only in PVP battles, and only when a root is assigned.
			if (pvp_count_root != null)
			{
				if (FieldControl.instance.GetBattleMode () == FieldBattleMode.PVP)
				{
					pvp_count_root.gameObject.SetActive (true);
				}
				else
				{
					pvp_count_root.gameObject.SetActive (false);
				}
			}

			// Resetting to 0 means the first UpdateCharInfo sees a type change and runs
			// StartBreakEffect, whose switch plays no effect for 0 and only sets the icon.
			current_gauge_type = 0;
			process_effect = false;
			tr_ui_old.gameObject.SetActive (false);
			tr_ui_new.gameObject.SetActive (true);

			//실드 게이지 다이렉팅으로 초기화
			if(CinemaIntro.CI_Control.ci_instance != null && CinemaIntro.CI_Control.ci_instance.gameObject.activeSelf)
			{
				SetShieldGuageForCinema();
			}
			else
			{
				SetShieldGuage();
			}

			col_hp_info.gameObject.SetActive (true);
		}

		/// <summary>
		/// Uses win_count[0] when the shown character is FieldControl's PC and win_count[1]
		/// otherwise. Slots with an index below the win count get pvp_light_tex[1] and the rest get
		/// pvp_light_tex[0]; with 2 wins and 3 slots, slots 0 and 1 use index 1.
		/// </summary>
		public void UpdatePVPCount()
		{
			if (cur_char == null)	return;
			if (FieldControl.instance.GetBattleMode() != FieldBattleMode.PVP)	return;
			// The round count is the only change trigger, so the lights are redrawn at most once
			// per round.
			if (last_pvp_round_count == FieldControl.instance.GetBattleData().round_count)	return;

			last_pvp_round_count = FieldControl.instance.GetBattleData().round_count;

			int cur_win = 0;
			if (cur_char == FieldControl.instance.GetPC().char_data)
			{
				cur_win = FieldControl.instance.GetBattleData().win_count[0];
			}
			else
			{
				cur_win = FieldControl.instance.GetBattleData().win_count[1];
			}

			for (int i = 0; i < pvp_wins.Length; ++i)
			{
				pvp_wins [i].SetTexture (i < cur_win ? pvp_light_tex [1] : pvp_light_tex [0]);
			}
		}

		public void Hide()
		{
			FadeOut();

			if (GarriNex.MainUI.UI_Chat.instance != null)
			{
				GarriNex.MainUI.UI_Chat.instance.ShowLineGroup (false);
			}
		}

		void OnFadeEnd(bool is_fade_out)
		{
			if (is_fade_out)
			{
				gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// The leader's shield goes in cur_shield[0] but its type in cur_type[2], sub1 fills slot 1
		/// of both, and sub2's type goes in cur_type[0]. Setup receives the shields as sub2, sub1,
		/// leader, so type index i lines up with the i-th shield argument. Missing guardians stay
		/// at 0. Types index type_icons with type - 1, so a leader's type must be at least 1.
		/// </summary>
		public virtual void SetShieldGuage()
		{
			UpdateCharData();


			// 가드별로 표시되는 실드 게이지
			int[] cur_shield = new int[3] {0, 0, 0};
			byte[] cur_type = new byte[3] { 0, 0, 0 };

			icon_hp_type.gameObject.SetActive (false);

			Guardian leader = cur_char.GetLeaderGuardian ();

			if (leader != null)
			{
				cur_shield[0] = leader.GetGuardianShield();
				cur_type[2] = (byte)leader.GetGuardianType ();

				icon_hp_type.gameObject.SetActive (true);
				icon_hp_type.SetTexture (type_icons [cur_type [2] - 1]);
			}

			Guardian sub1 = cur_char.GetSkillSelected().GetSubGuardian1();
			Guardian sub2 = cur_char.GetSkillSelected().GetSubGuardian2();
			if (sub1 != null)
			{
				cur_shield[1] = sub1.GetGuardianShield();
				cur_type[1] = (byte)sub1.GetGuardianType ();
			}

			if (sub2 != null)
			{
				cur_shield[2] = sub2.GetGuardianShield();
				cur_type[0] = (byte)sub2.GetGuardianType ();
			}

			three_gauge.Setup(cur_type, 
				cur_shield[2], 
				cur_shield[1], 
				cur_shield[0]);
		}

		/// <summary>
		/// 실드 게이지 시네마 다이렉팅으로 초기화
		/// </summary>
		public virtual void SetShieldGuageForCinema()
		{
			// Uses the same slot layout as SetShieldGuage, but the guardians come from the intro's
			// ci_us_guardians array in leader, sub1, sub2 order, so that array must hold at least
			// three entries.
			UpdateCharData();

			// 가드별로 표시되는 실드 게이지
			int[] cur_shield = new int[3] {0, 0, 0};
			byte[] cur_type = new byte[3] { 0, 0, 0 };

			icon_hp_type.gameObject.SetActive (false);

			GarriNex.CinemaIntro.CI_Control cinema_data = GarriNex.CinemaIntro.CI_Control.ci_instance;
			
			FieldGuardian[] guardians = null;

			guardians = cinema_data.ci_us_guardians;

			Guardian leader = guardians[0].GetGuardianInfo();

			if (leader != null)
			{
				cur_shield[0] = leader.GetGuardianShield();
				cur_type[2] = (byte)leader.GetGuardianType();

				icon_hp_type.gameObject.SetActive(true);
				icon_hp_type.SetTexture(type_icons[cur_type[2] - 1]);
				
			}

			Guardian sub1 = guardians[1].GetGuardianInfo();
			if (sub1 != null)
			{
				cur_shield[1] = sub1.GetGuardianShield();
				cur_type[1] = (byte)sub1.GetGuardianType ();
			}
			
			Guardian sub2 = guardians[2].GetGuardianInfo();
			if (sub2 != null)
			{
				cur_shield[2] = sub2.GetGuardianShield();
				cur_type[0] = (byte)sub2.GetGuardianType ();
			}

			three_gauge.Setup(cur_type, 
				cur_shield[2], 
				cur_shield[1], 
				cur_shield[0]);
		}

		public virtual void UpdateCharData()
		{
			// A null PC data keeps the previously shown character.
			PlayerCharacter cur_data = FieldControl.instance.GetPC().char_data;

			// non-multi로 시작해서 중간에 multi로 바뀌면 pc를 다시 받아줌.
			if (cur_char != cur_data && cur_data != null)
			{
				cur_char = cur_data;
				char_revision_id = -1;
			}
		}

		// Update is called once per frame
		public override void Update()
		{
			// Returns early while the sandbox instance is absent. A character revision change
			// redraws both info and icons, while a status-effect revision change redraws only the
			// icons; the tooltip and PVP checks run every frame.
			base.Update();

			if (GarriNexSandBox.instance == null)
			{
				return;
			}

			UpdateCharData();
			if (cur_char != null)
			{
				if (cur_char.revision != char_revision_id)
				{
					char_revision_id = cur_char.revision;

					UpdateCharInfo ();

					UpdateStatusIcons ();
				}
			}

			if (cur_char != null)
			{
				if (cur_char.StatusEffects.revision != status_revision_id)
				{
					status_revision_id = cur_char.StatusEffects.revision;
					UpdateStatusIcons ();
				}
			}

			Process_StatusTip ();

			UpdatePVPCount ();
		}

		/// <summary>
		/// Writes the labels and gauges of both the old and the new layouts, although Show keeps
		/// only the new one active. For example, shield 1234, max 2000 and a ratio of 0.617 give
		/// "1,234 / 2,000 (61.7%)" under an English culture, from N0 grouping and one F1 decimal.
		/// </summary>
		void UpdateCharInfo()
		{
			char_name.SetText(cur_char.Name);
			char_level.SetText("Lv." + cur_char.Level);

			shield_gauge_root.gameObject.SetActive (cur_char.GuardianShieldMax > 0);
			shield_gauge_root_new.gameObject.SetActive (cur_char.GuardianShieldMax > 0);
			shield_gauge.SetGauge(cur_char.GetShieldRatio());
			three_gauge.SetGauge(cur_char.GetShieldRatio());

			// A change of the gauge's current type starts the break effect; process_effect keeps
			// overlapping changes from starting another one.
			if (current_gauge_type != three_gauge.GetCurrentGuageType())
			{
				StartCoroutine (StartBreakEffect());
			}

			float shield_ratio = 0;
			shield_ratio = cur_char.GetShieldRatio () * 100;
			shield_value.SetText(cur_char.GuardianShield.ToString("N0") + "/" +
				cur_char.GuardianShieldMax.ToString("N0"));
			shield_value_new.SetText(string.Format("{0} / {1} ({2}%)", cur_char.GuardianShield.ToString("N0"),
				cur_char.GuardianShieldMax.ToString("N0"), shield_ratio.ToString("F1")));
			shield_value_new_2.SetText(cur_char.GuardianShield.ToString("N0"));

			hp_gauge.SetGauge(cur_char.GetHpRatio());
			hp_gauge_new.SetGauge (cur_char.GetHpRatio ());
			// Class must be at least 1 and within class_icons.Length, since the icon is indexed
			// with Class - 1.
			char_icon.SetTexture (class_icons [cur_char.Class - 1]);

			hp_value.SetText(cur_char.Hp.ToString("N0") + "/" + cur_char.GetMaxHp().ToString("N0"));
			float hp_ratio = 0;
			hp_ratio = cur_char.GetHpRatio () * 100;
			hp_value_new.SetText(string.Format("{0} / {1} ({2}%)", cur_char.Hp.ToString("N0"),
				cur_char.GetMaxHp().ToString("N0"), hp_ratio.ToString("F1")));
			hp_value_new_2.SetText(cur_char.Hp.ToString("N0"));

			friend_root.gameObject.SetActive (false);
		}

		/// <summary>
		/// Fills slots in order from the display list. Slots beyond the list get Setup(null), and
		/// entries beyond the slot count are not shown; for example, 5 slots and 2 effects set
		/// slots 0 and 1 and hide slots 2 to 4.
		/// </summary>
		void UpdateStatusIcons()
		{
			StatusEffectResult[] status_icon_list = cur_char.StatusEffects.GetDisplayStatusEffectList();

			for (int i = 0; i < status_icons.Length; ++i)
			{
				if (i >= status_icon_list.Length)
				{
					// Hide
					status_icons[i].Setup(null);
				}
				else
				{
					status_icons[i].Setup(status_icon_list[i]);
				}
			}
		}

		/// <summary>
		/// A touch down on the HP collider shows the HP info, and a touch down on a status icon
		/// opens that icon's tooltip and remembers it. A move onto a different icon shows that
		/// icon's tooltip, even if the touch began elsewhere. Any touch up hides both.
		/// </summary>
		void Process_StatusTip()
		{
			TouchData data = InputModule.SingleTouchDown();
			if (data != null)
			{
				Collider col = InputModule.HitCollider(data.pos);
				if (col_hp_info.gameObject.activeSelf && col_hp_info == col)
				{
					hp_info_root.gameObject.SetActive (true);
				}
				foreach (UI_StatusIcon status in status_icons)
				{
					if (status.col == col)
					{
						cur_down = status;
						status_tip.Show(status);
						break;
					}
				}
			}

			data = InputModule.SingleTouchMove();
			if (data != null)
			{
				Collider col = InputModule.HitCollider(data.pos);
				UI_StatusIcon cur_point = null;
				foreach (UI_StatusIcon status in status_icons)
				{
					if (status.col == col)
					{
						cur_point = status;
						break;
					}
				}

				if (cur_point != null && cur_down != cur_point)
				{
					cur_down = cur_point;
					status_tip.Show(cur_point);
					cur_down = cur_point;
				}
			}

			data = InputModule.SingleTouchUp();
			if (data != null)
			{
				if (hp_info_root.gameObject.activeSelf)
				{
					hp_info_root.gameObject.SetActive (false);
				}
				if (cur_down != null)
				{
					status_tip.Hide();
					cur_down = null;
				}
			}
		}

		/// <summary>
		/// Spawns one pooled effect per entry, parents it to status_effect_root and numbers the
		/// effects consecutively from index. Returns the index after the last one used; for
		/// example, index 3 with two results uses 3 and 4 and returns 5.
		/// </summary>
		public int SpawnStatusEffect(System.Collections.Generic.List<StatusEffectResult> effect_list, int index)
		{
			foreach (StatusEffectResult result in effect_list)
			{
				Transform tr = Pool.Spawn(status_icon_effect_source.transform);
				tr.gameObject.SetActive (true);
				ChildAttachData.AttachToParent(status_effect_root, tr);
				UI_StatusIcon_Effect spawned_effect = tr.GetComponent<UI_StatusIcon_Effect>();

				spawned_effect.Setup(result, index);
				index++;
			}

			return index;
		}

		/// <summary>
		/// Plays the break effect for the type being left, because the first switch reads
		/// current_gauge_type before it is updated. Types 1 to 3 spawn their effect and wait for
		/// its animation length. Afterwards the icon gets type_icons[type - 1] for types 1 to 3,
		/// and type_icons[3] for anything else, including 0. For example, leaving type 2 for type 0
		/// plays the second effect, then shows type_icons[3].
		/// </summary>
		public IEnumerator StartBreakEffect()
		{
			if (process_effect == false)
			{
				process_effect = true;

				for (int i = 0; i < effect_type_keep.Length; ++i)
				{
					effect_type_keep [i].gameObject.SetActive (false);
				}

				icon_shield_type.gameObject.SetActive (true);

				Effect_BasicParam ebp = null;

				Effect_BasicParam.AsyncSpawnResult ar = new Effect_BasicParam.AsyncSpawnResult();
				switch (current_gauge_type)
				{
				case 1:
					yield return Effect_BasicParam.Spawn ("ui_barrier_break_star", TelteLor.Scene.AssetType.etc, 
						icon_shield_type.transform, icon_shield_type.transform, ar);
					ebp = ar.effect_result;
					break;
				case 2:					
					yield return Effect_BasicParam.Spawn ("ui_barrier_break_luna", TelteLor.Scene.AssetType.etc, 
						icon_shield_type.transform, icon_shield_type.transform, ar);
					ebp = ar.effect_result;
					break;
				case 3:					
					yield return Effect_BasicParam.Spawn ("ui_barrier_break_sola", TelteLor.Scene.AssetType.etc, 
						icon_shield_type.transform, icon_shield_type.transform, ar);
					ebp = ar.effect_result;
					break;

				default:
					break;
				}
				if (ebp != null)
				{
					yield return new WaitForSeconds (ebp.animation_length);
				}

				current_gauge_type = three_gauge.GetCurrentGuageType ();
				switch (current_gauge_type)
				{
				case 1:
					icon_shield_type.SetTexture (type_icons [0]);
					break;
				case 2:
					icon_shield_type.SetTexture (type_icons [1]);
					break;
				case 3:
					icon_shield_type.SetTexture (type_icons [2]);
					break;
				default:
					icon_shield_type.SetTexture (type_icons [3]);
					break;
				}
				process_effect = false;
			}
		}

		/// <summary>
		/// help_tip_root must be assigned whenever btn_help is, because it is used here without a
		/// null check.
		/// </summary>
		public void OnBtnHelptip(ButtonControl b)
		{
			help_tip_root.gameObject.SetActive (!help_tip_root.gameObject.activeSelf);
		}
	}
}
