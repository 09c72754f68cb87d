/*
 * A health bar widget that follows a FieldMonster and redraws its gauges, attack turn counter,
 * status icons, reserved skill icon and type icon from the monster's BattleMonsterInfo. SetTarget
 * binds the monster, records the offset from the monster to its info bar dummy and schedules one
 * re-measure 0.1 s later, and LateUpdate places the widget at that offset each frame. Update
 * redraws only when the info's revision differs from the last one drawn; ResetRevision sets it
 * back to 0. SetLayer and OnPool_Despawn shift the render queue by four per layer and undo it.
 */
using UnityEngine;
using GarriNex.SandBox;
using TelteLor.UI;

namespace GarriNex.Field
{
	[RequireComponent(typeof(TelteLor.Scene.ChildAttachData))]
	public class UI_SingleMonsterCondition : MonoBehaviour
	{
		public SpriteGauge hp_gauge;
		public SpriteGauge shield_gauge;
		public TextLabel remain_turn;

		public MeshSprite skill_icon;

		public UI_StatusIcon[]	status_icons;

		public Transform	shield_gauge_root;

		public MeshSprite	boss_icon;
		public MeshSprite	type_icon;

		public ThreeDivFrame	hp_base;
		public ThreeDivFrame	sh_base;

		public Texture[]	base_texs;

		// private.............
		FieldMonster	target_monster;
		BattleMonsterInfo	monster_info;
		Transform	tr;
		Transform	target_tr;

		/// <summary>
		/// Revision last drawn; Update returns early while it matches.
		/// </summary>
		int revision_id;

		Vector3	offset;

		int	ui_layer;

		Transform	info_bar_tr;

		/// <summary>
		/// Time at which LateUpdate measures the offset again; 0 means none is pending.
		/// </summary>
		float reset_pos_time;

		public FieldMonster	GetTargetMonster()	{ return target_monster; }

		// Use this for initialization
		void Awake()
		{
			tr = transform;
		}

		void Start()
		{
		}


		void OnPool_Despawn()
		{
			if ( ui_layer != 0 ) {
				// Reverses SetLayer's shift, e.g. layer 3 moved by +12 is moved by -12, so a
				// pooled widget returns at its base queue.
				RenderBase.MoveRenderQueueOffset(transform, -ui_layer*4);
				ui_layer = 0;
			}
		}

		public void SetLayer(int l)
		{
			ui_layer = l;

			if ( ui_layer > 0 ) {
				RenderBase.MoveRenderQueueOffset(transform, ui_layer*4);
			}
		}

		// Update is called once per frame
		void Update ()
		{
			if ( monster_info == null ) return;
			
			if ( revision_id == monster_info.revision ) return;

			revision_id = monster_info.revision;

			hp_gauge.SetGauge(monster_info.GetHpRatio());
			shield_gauge.SetGauge(monster_info.GetShieldRatio());

			// Turns of 3 or more are white, 1 to 2 yellow and 0 red; a negative turn keeps the
			// previous color but still shows its number.
			int turn = monster_info.RemainAttackTurn;
			if ( turn >= 3 )	remain_turn.SetColor(Color.white);
			else if ( turn >= 1 ) remain_turn.SetColor(Color.yellow);
			else if ( turn >= 0 ) remain_turn.SetColor(Color.red);
			remain_turn.SetText(turn.ToString());

			// The rest of the redraw still runs after a dead monster's widget is hidden.
			if ( target_monster.IsDead() )
			{
				gameObject.SetActive(false);
			}

			StatusEffectResult[] list = monster_info.StatusEffects.GetDisplayStatusEffectList(true);

			// Slots past the list length get null, e.g. five icons and two effects clear slots 2
			// to 4.
			for(int i=0; i<status_icons.Length; ++i)
			{
				if ( i >= list.Length )	{
					status_icons[i].Setup(null);
				}
				else {
					status_icons[i].Setup(list[i]);
				}			
			}

			if ( monster_info.GetReservedSkill() == null ) {
				skill_icon.gameObject.SetActive(false);
			}
			else {
				skill_icon.gameObject.SetActive(true);
				skill_icon.SetTexture(monster_info.GetReservedSkill().GetIconTexturePath(), TelteLor.Scene.AssetType.etc);
			}

			if (monster_info.ShowSkillDescMob)
			{
				boss_icon.gameObject.SetActive(true);
				hp_base.SetTexture(base_texs[1]);
				sh_base.SetTexture(base_texs[1]);
			}
			else
			{
				boss_icon.gameObject.SetActive(false);
				hp_base.SetTexture(base_texs[0]);
				sh_base.SetTexture(base_texs[0]);
			}

			if ( type_icon != null )
			{
				type_icon.gameObject.SetActive(true);
				int series = 0;
				// Series comes from the shield while any shield remains, otherwise from HP; if
				// both are zero it stays 0.
				if ( monster_info.Shield > 0 )		series = monster_info.ShieldSeries;
				else if ( monster_info.Hp > 0 )		series = monster_info.HpSeries;

				switch((CharacterSeries)series) {
					// tex_type on the shared UI_MonsterCondition is read in series order Dream,
					// Legend, Myth, Faerytale, Origin; any other series hides the icon.
					case CharacterSeries.Dream:		type_icon.SetTexture( UI_MonsterCondition.instance.tex_type[0] ); break;
					case CharacterSeries.Legend:	type_icon.SetTexture( UI_MonsterCondition.instance.tex_type[1] ); break;
					case CharacterSeries.Myth:		type_icon.SetTexture( UI_MonsterCondition.instance.tex_type[2] ); break;
					case CharacterSeries.Faerytale:	type_icon.SetTexture( UI_MonsterCondition.instance.tex_type[3] ); break;
					case CharacterSeries.Origin:	type_icon.SetTexture( UI_MonsterCondition.instance.tex_type[4] ); break;
					default:
						type_icon.gameObject.SetActive(false);
						break;
				}
			}
		}

		void LateUpdate()
		{
			if ( reset_pos_time != 0 && Time.time >= reset_pos_time )
			{
				if ( target_monster != null )
				{
					// One re-measure only; afterwards the offset stays fixed until the next
					// SetTarget.
					offset = info_bar_tr.position - target_tr.position;
				}
				reset_pos_time = 0;
			}

			if ( target_tr != null )
			{
				tr.position = target_tr.position + offset;
			}
		}

		public void SetTarget(FieldMonster m)
		{
			target_monster = m;
			// Everything is cleared first, so SetTarget(null) detaches the widget and Update stops
			// redrawing.
			target_tr = null;
			monster_info = null;
			info_bar_tr = null;
			offset = Vector3.zero;

			if ( target_monster != null )
			{
				target_tr = target_monster.transform;
				monster_info = target_monster.GetBattleMonsterInfo();
				info_bar_tr = target_monster.GetInfoBarDummy();
				offset = info_bar_tr.position - target_tr.position;

				// The shield gauge is shown only for monsters that have a max shield.
				shield_gauge_root.gameObject.SetActive(monster_info.GetMaxShield() > 0);
			}

			tr = transform;
			if ( target_tr != null )
			{
				tr.position = target_tr.position + offset;
			}

			// Starts the 0.1 s countdown checked in LateUpdate.
			reset_pos_time = Time.time + 0.1f;
		}

		public void ResetRevision()
		{
			revision_id = 0;
		}
	}
}
