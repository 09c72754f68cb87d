using UnityEngine;
using GarriNex.SandBox;
using TelteLor.UI;
using TelteLor.Scene;

namespace GarriNex.Field
{
	public class UI_BattleResult_ExpItem : MonoBehaviour
	{
		public TextLabel		txt_level;
		public Transform		garrinex;
		public TextLabel		txt_cost;
		public TextLabel		txt_next_level;
		public TextLabel		txt_attack;
		public TextLabel		txt_hp;
		public TextLabel		txt_energy;
		public MeshSprite		icon;
		public MeshSprite		icon_board;
		public MeshSprite		icon_type;
		public MeshSpriteArray	star;
		public SpriteGauge		exp_gauge;

		public Texture[]		pc_icons;

		enum Step
		{
			Wait = 0,
			Gauge,
			GarriNex,
			End,
		}

		private Step			step;
		private float			step_end_time;
		private bool			is_pc;
		private bool			is_garrinex;
		private float			gauge_target;
		private int				level_new;
		private float			exp_new_ratio;
		private int				gain_cost;
		private int				gain_attack;
		private int				gain_hp;
		private int				gain_energy;
		private long			remain_exp;

		// Use this for initialization
		void Start()
		{
		}

		// Update is called once per frame
		void Update()
		{
			switch ( step )
			{
			case Step.Gauge:
				// The gauge gets 0.5 seconds (set in Start_Gauge or SetupGuardian) to reach
				// gauge_target. On a garrinex the bar fills to 1.0 first and then restarts from
				// empty. For example, it goes 0.7 to 1.0, then 0.0 to 0.4.
				if ( Time.time >= step_end_time )
				{
					if ( !is_garrinex )
					{
						step = Step.End;
					}
					else
					{
						step = Step.GarriNex;
						// The stat lines are hidden now and shown again one second later, in the
						// GarriNex step.
						step_end_time = Time.time + 1.0f;
						if ( txt_cost != null ) txt_cost.gameObject.SetActive( false );
						if ( txt_attack != null ) txt_attack.gameObject.SetActive( false );
						if ( txt_hp != null ) txt_hp.gameObject.SetActive( false );
						if ( txt_energy != null ) txt_energy.gameObject.SetActive( false );

						txt_level.SetText( MultiLangTable.GetString(
							"GUARDIAN_DESC_ICON_LEVEL", new string[]{ level_new.ToString() } ) );

						// The bar is snapped to empty before it animates, so the new level's ratio
						// grows from zero instead of falling back from full.
						exp_gauge.SetGaugeNow( 0.0f );
						exp_gauge.SetGauge( exp_new_ratio );

						if ( is_pc )
						{
							// remain_exp is read after the garrinex, so it is the experience still
							// needed for the level after level_new.
							PlayerCharacter pc = FieldControl.instance.GetMainPC().char_data;
							remain_exp = pc.GetRemainExpToNextLevel();

							txt_next_level.gameObject.SetActive( true );
							txt_next_level.SetText( MultiLangTable.GetString(
								"BATTLE_REWARD_NEXT_LEVEL_EXP",
								new string[] { remain_exp.ToString("N0") } ) );

							UI_BattleResult_Normal.instance.Play_PCGarriNexEffect();
						}
					}
				}
				break;
			case Step.GarriNex:
				// Each stat line is turned on again. A gain of zero or less shows a single space,
				// so the line stays blank but active.
				if ( Time.time >= step_end_time )
				{
					if ( is_garrinex )
					{
						garrinex.gameObject.SetActive( true );
					}

					if ( txt_cost != null )
					{
						txt_cost.gameObject.SetActive( true );
						if ( gain_cost > 0 )
						{
							txt_cost.SetText( MultiLangTable.GetString( "GUARDIAN_COST" ) + " +" + gain_cost.ToString() );
						}
						else
						{
							txt_cost.SetText( " " );
						}
					}
					if ( txt_attack != null )
					{
						txt_attack.gameObject.SetActive( true );
						if ( gain_attack > 0 )
						{
							txt_attack.SetText( MultiLangTable.GetString( "INVENTORY_ITEM_INFO_ATTACK" ) + " +" + gain_attack.ToString() );
						}
						else
						{
							txt_attack.SetText( " " );
						}
					}
					if ( txt_hp != null )
					{
						txt_hp.gameObject.SetActive( true );
						if ( gain_hp > 0 )
						{
							txt_hp.SetText( MultiLangTable.GetString( "INVENTORY_ITEM_INFO_HP" ) + " +" + gain_hp.ToString() );
						}
						else
						{
							txt_hp.SetText( " " );
						}
					}
					if ( txt_energy != null )
					{
						txt_energy.gameObject.SetActive( true );
						if ( gain_energy > 0 )
						{
							txt_energy.SetText( MultiLangTable.GetString( "ACHIEVEMENT_REWARD_ENERGY" ) + " +" + gain_energy.ToString() );
						}
						else
						{
							txt_energy.SetText( " " );
						}
					}

					step = Step.End;
				}
				break;
			case Step.End:
				break;
			}
		}

		public void SetupPC()
		{
			PlayerCharacter pc = FieldControl.instance.GetMainPC().char_data;
			FieldBattleContext battle_ctx = FieldControl.instance.GetBattleContext();

			garrinex.gameObject.SetActive( false );
			// Class is treated as 1-based, so pc_icons must hold at least Class entries. A Class
			// of 0 would index out of range.
			icon.SetTexture( pc_icons[ pc.Class - 1 ] );

			// In raid mode no level change is shown. The bar starts and ends at the current ratio,
			// so the gauge animation has no visible movement.
			if ( FieldControl.instance.GetBattleMode() == FieldBattleMode.Raid )
			{
				txt_level.SetText( MultiLangTable.GetString(
						"GUARDIAN_DESC_ICON_LEVEL", new string[]{ pc.Level.ToString() } ) );
				txt_next_level.gameObject.SetActive( false );

				exp_gauge.SetGaugeNow( pc.GetExpRatio() );
				gauge_target = pc.GetExpRatio();

				is_garrinex = false;
			}
			else
			{
				txt_level.SetText( MultiLangTable.GetString(
						"GUARDIAN_DESC_ICON_LEVEL", new string[]{ battle_ctx.PcLevelOld.ToString() } ) );

				level_new = battle_ctx.PcLevelNew;
				if ( battle_ctx.PcLevelNew > battle_ctx.PcLevelOld ) 
				{
					is_garrinex = true;
					
					// The analytics event is written here at setup, not when the garrinex
					// animation plays. It is written once for each call that sees a higher level.
					int field_battle_cleared_num = GarriNexSandBox.instance.GetGameUserInfo().GetFieldBattleClearedInfo().CalcTotalClearedCount();
					GA_GarriNexEvent.WriteEvent_GarriNex( level_new, field_battle_cleared_num );
				}
				else
				{
					is_garrinex = false;
				}
				
				// The gains are reset on every setup so that values from an earlier battle are
				// never shown when there is no garrinex.
				gain_cost = 0;
				gain_attack = 0;
				gain_hp = 0;
				gain_energy = 0;
				
				if ( is_garrinex )
				{
					// On a garrinex the bar starts at the old experience measured against the
					// previous level, and it fills to full.
					exp_gauge.SetGaugeNow( pc.GetExpRatio_PrevLevel( battle_ctx.PcExpOld ) );
					gauge_target = 1.0f;
					exp_new_ratio = pc.GetExpRatio( battle_ctx.PcExpNew );
					
					gain_cost = battle_ctx.PcCostNew - battle_ctx.PcCostOld;
					gain_attack = battle_ctx.PcAttackNew - battle_ctx.PcAttackOld;
					gain_hp = battle_ctx.PcHpNew - battle_ctx.PcHpOld;
					
					// The next-level text stays hidden until the GarriNex step, after the bar has
					// filled.
					txt_next_level.gameObject.SetActive( false );
				}
				else
				{
					exp_gauge.SetGaugeNow( pc.GetExpRatio( battle_ctx.PcExpOld ) );
					gauge_target = pc.GetExpRatio( battle_ctx.PcExpNew );
					
					remain_exp = pc.GetRemainExpToNextLevel();
					
					txt_next_level.gameObject.SetActive( true );
					txt_next_level.SetText( MultiLangTable.GetString(
							"BATTLE_REWARD_NEXT_LEVEL_EXP",
							new string[] { remain_exp.ToString("N0") } ) );
				}
			}

			is_pc = true;
			step = Step.Wait;	// Start_Gauge()에서 Gauge로 넘어감.
		}

		public void Start_Gauge()
		{
			// This moves a PC row out of Wait. Guardian rows skip Wait and start the gauge from
			// SetupGuardian.
			step = Step.Gauge;
			step_end_time = Time.time + 0.5f;
			exp_gauge.SetGauge( gauge_target );
		}

		public void SetupGuardian( Guardian g, BattleResult br )
		{
			icon.SetTexture( g.GetIconTexturePath(), AssetType.etc );
			icon_type.SetTexture( g.GetTypeTextureName(), AssetType.etc );

			garrinex.gameObject.SetActive( false );

			if ( FieldControl.instance.GetBattleMode() == FieldBattleMode.Raid )
			{
				txt_level.SetText( MultiLangTable.GetString(
						"GUARDIAN_DESC_ICON_LEVEL", new string[]{ g.Level.ToString() } ) );

				exp_gauge.SetGaugeNow( g.GetExpRatio() );
				gauge_target = g.GetExpRatio( br.exp_new );
			}
			else
			{
				txt_level.SetText( MultiLangTable.GetString(
						"GUARDIAN_DESC_ICON_LEVEL", new string[]{ br.level_old.ToString() } ) );

				level_new = br.level_new;
				// 수호신이 exp가 적은데도 Level Up한 경우가 있다.
				if ( br.level_new > br.level_old )
				{
					is_garrinex = true;
				}
				else
				{
					is_garrinex = false;
				}

				if ( is_garrinex )
				{
					exp_gauge.SetGaugeNow( g.GetExpRatio_PrevLevel( br.exp_old ) );
					gauge_target = 1.0f;
					exp_new_ratio = g.GetExpRatio( br.exp_new );
				}
				else
				{
					exp_gauge.SetGaugeNow( g.GetExpRatio( br.exp_old ) );
					gauge_target = g.GetExpRatio( br.exp_new );
				}
			}

			star.Setup( g.GetGrade() );

			is_pc = false;
			step = Step.Gauge;
			// The gauge timing starts here, and the gauge is told to animate to gauge_target.
			step_end_time = Time.time + 0.5f;
			exp_gauge.SetGauge( gauge_target );
		}
	}
}
