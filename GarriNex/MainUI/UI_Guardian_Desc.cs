/*
 * Shows the details of one guardian, rune or other guardian item, and is reused by the inventory,
 * book, guardian box, PvP and mix screens. Setup(UI_Guardian_Item) sends the item's guardian or
 * stone to the matching Setup overload. That overload swaps boards, fills the skill and rune icons
 * and calls RefreshData. Each Update, touch input can pick a skill or rune icon as cur_icon;
 * RefreshSkillTooltip then builds its description, and RefreshDescSize resizes the board and
 * stores the height that GetHeight returns. Check_n_Refresh compares the stored revision ids every
 * frame to redraw after model changes. desc_type should be set through SetDescType before Setup,
 * because the register and sell buttons and the selection notices all branch on it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using GarriNex.SandBox;
using TelteLor;
using TelteLor.UI;
using TelteLor.MiniJSON;

using GarriNex.MainUI;
using GarriNex.Popup;

namespace GarriNex.MainUI
{
	public class UI_Guardian_Desc : AlphaFader
	{
		/// <summary>
		/// Label color for the rune type line: index 0 (red) when the rune equip screen blocks this
		/// rune by type, index 1 otherwise.
		/// </summary>
		private static Color[] rune_type_color = new Color[]
		{
			Color.red,
			new Color(191.0f / 255.0f, 148 / 255.0f, 101 / 255.0f)
		};
		
		/// <summary>
		/// Label color for the rune socket line: index 0 (red) when the rune equip screen blocks
		/// this rune by shape, index 1 otherwise.
		/// </summary>
		private static Color[] rune_shape_color = new Color[]
		{
			Color.red,
			Color.white
		};
		
		/// <summary>
		/// Selects the host screen. It decides whether SetShowType shows the register button, how
		/// Setup sets that button, which screen ProcessInput notifies on a new selection, and what
		/// the register, sell and rune enchant buttons do. Default and Book hide the register
		/// button.
		/// </summary>
		public enum GuardianDescType
		{
			Default = 0,
			Inventory,
			Book,
			Guardian,
			PvP,
			Mix,
		}

		/// <summary>
		/// When assigned, a new or cleared selection is reported here through ReAttachDesc instead
		/// of to the screen singletons.
		/// </summary>
		public UI_Guardian_Board board_owner = null;
		
		public GameObject default_board = null;

		public GameObject item_info_board = null;
		
		public GameObject rune_info_board = null;
		public TextLabel rune_name = null;
		public TextLabel rune_level = null;
		public TextLabel rune_type = null;
		public SpriteGauge rune_exp_guage = null;
		public TextLabel rune_socket = null;
		public ButtonControl btn_rune_item_enchant = null;
		public FrameBoard board_btn_rune_item_enchant = null;
		public ButtonControl btn_rune_item_sell = null;
		public UI_Guardian_Rune_option[] items_sub_options = null;
		
		public FrameBoard board = null;
		public FrameBoard skill_tooltip_board = null;
		
		public TextLabel guardian_name = null;
		public TextLabel guardian_level = null;
		public GameObject guardian_skill_info = null;
		
		public TextLabel guardian_stone_name = null;
		public TextLabel guardian_stone_desc = null;
		public TextLabel guardian_season_info = null;
		public ButtonControl btn_select_enchant = null;
		public TextLabel txt_btn_select_enchant = null;
		public ButtonControl btn_select_register = null;
		public ButtonControl btn_sell_guardian = null;
		public MultiLangTextLabel mltxt_btn_sell_guardian = null;
		public FrameBoard frame_btn_sell_guardian = null;
		public TextLabel txt_select_register = null;
		public FrameBoard frame_btn_register = null;

		public MeshSprite ms_icon_leader = null;
		public MeshSprite ms_guardian_type = null;
		public MeshSpriteArray ms_icon_star = null;
		
		public UI_Equip_Guardian_Skill[] equip_guardian_skill = null;

		public TextLabel txt_attack = null;
		public TextLabel txt_shield = null;
		public TextLabel txt_exp = null;
		public TextLabel txt_register = null;
		public TextLabel txt_cost = null;
		public TextLabel txt_grade = null;
		public TextLabel txt_guardian_type = null;
		public TextLabel txt_enchant_level = null;
		public TextLabel txt_attack_add = null;
		public TextLabel txt_shield_add = null;
		public TextLabel txt_skill_desc = null;
		
		public SpriteGauge exp_gauge = null;
		
		public float base_height = 0.0f;		// now size in player guadrian board
		private float total_height = 0.0f;		// total size in scroll guadrian board
		/// <summary>
		/// Indexed 0 to 3 by RefreshDescSize: 0 and 1 are used without a rune icon row (tooltip
		/// closed or open), and 2 and 3 with one. Both arrays need four entries.
		/// </summary>
		public float[] ref_base_height = null;
		public float[] ref_scroll_height = null;
		public float ref_item_base_height;		// base_height in item result guadrian board 
		public float ref_item_scroll_height;	// scroll_height in item result guadrian board 
		
		public GameObject skill_icon_root = null;
		/// <summary>
		/// Indexed by the number of visible skill icons minus one, with zero icons using entry 0,
		/// so three entries are needed.
		/// </summary>
		public Vector3[] skill_icon_pos = null;
		public GameObject root_tooltip = null;
		public GameObject select_arrow = null;
		public GameObject select_edge = null;
		public TextLabel skill_name = null;
		public TextLabel cool_turn = null;
		public TextLabel skill_desc = null;
		public FrameBoard board_tooltip = null;
		/// <summary>
		/// Indexed by the selected icon's row_index to place the description text.
		/// </summary>
		public Vector3[] skill_desc_pos = null;

		public Vector3 pos_arrow = Vector3.zero;
		
		public UI_Guardian_Item result_evolution_slot;
		
		public Transform root_rune_skills;
		
		/// <summary>
		/// rune_icon_pos is indexed by the guardian's equip slot count minus one. rune_icon_y_pos
		/// replaces the y value: entry 1 when a row-0 icon's description is open, entry 0
		/// otherwise.
		/// </summary>
		public Vector3[] rune_icon_pos;
		public float[] rune_icon_y_pos;

		public UI_Equip_Guardian_Skill[] equip_guardian_rune;
		
		public ButtonControl btn_rune_enchant = null;
		public FrameBoard board_btn_rune_enchant = null;
		
		/// <summary>
		/// Icon textures for rune slots that are empty or locked, set after MakeEmpty clears the
		/// slot.
		/// </summary>
		public Texture tex_empty_rune_slot = null;
		public Texture tex_lock_rune_slot = null;
		
		public Transform root_sub_opt;
		public UI_Guardian_Rune_option[] sub_options;
		
		public Transform root_op_buttons;
		
		// ====================================================================================================
		// member veriable
		private PlayerCharacter cur_character = null;
		/// <summary>
		/// guardian and guardian_stone are filled one at a time by the Setup overloads, and
		/// RefreshData draws whichever is non-null. The revision ids record the model revision last
		/// drawn.
		/// </summary>
		private Guardian guardian = null;
		private GameItem guardian_stone = null;
		private UI_Guardian_Item parent_item = null;
		private int guardian_revision_id = -1;
		private int item_revision_id = -1;

		/// <summary>
		/// cur_icon is the selected icon that drives the tooltip. down_icon is the icon under a
		/// press that has not been released yet.
		/// </summary>
		private UI_Equip_Guardian_Skill cur_icon = null;
		private UI_Equip_Guardian_Skill down_icon = null;

		private float next_update_time = 0.0f;

		/// <summary>
		/// Holds the board size read in Awake, not a position; its x is reused as the width by
		/// every later SetSize.
		/// </summary>
		private UnityEngine.Vector2 init_pos_board = Vector2.zero;
		private UnityEngine.Vector2 init_pos_skillframe_board = Vector2.zero;

		private GuardianDescType desc_type = GuardianDescType.Default;
		
		/// <summary>
		/// Skill reference ids that a higher grade of the evolution group puts in skill slots 1 to
		/// 3, stored at indexes 0 to 2.
		/// </summary>
		public class EvolveSkill
		{
			public int grade;
			public int[] skill_ref = new int[3];
		}
		
		/// <summary>
		/// Keyed by grade and rebuilt by BuildEvolvSkill for each guardian shown.
		/// </summary>
		private Dictionary<int, EvolveSkill> evolvable_akills = new Dictionary<int, EvolveSkill>();
		
		/// <summary>
		/// Binds each button to a handler by method name on this object, and both enchant buttons
		/// share OnBtnRuneEnchant. board is read with no null check, so it must be assigned.
		/// </summary>
		public override void Awake()
		{
			base.Awake();
			
			if(btn_select_enchant != null) btn_select_enchant.SetCallback(gameObject, "OnBtnSelectEnchant");
			if(btn_select_register != null) btn_select_register.SetCallback(gameObject, "OnBtnSelectRegister");
			if(btn_sell_guardian != null) btn_sell_guardian.SetCallback(gameObject, "OnBtnSellGuardian");
			if(btn_rune_enchant != null) btn_rune_enchant.SetCallback(gameObject, "OnBtnRuneEnchant");
			if(btn_rune_item_enchant != null) btn_rune_item_enchant.SetCallback(gameObject, "OnBtnRuneEnchant");
			if(btn_rune_item_sell != null) btn_rune_item_sell.SetCallback(gameObject, "OnRuneSell");
			
			if(root_tooltip != null)
			{
				// select_arrow is used without a check, so it must be assigned whenever
				// root_tooltip is.
				root_tooltip.gameObject.SetActive(false);
				
				select_arrow.gameObject.SetActive(false);
			}
			
			init_pos_board.x	= board.size.x;
			init_pos_board.y	= board.size.y;
		}

		public	UI_Equip_Guardian_Skill	GetSelectedSkill(){return cur_icon;}

		public void	SetDescType(GuardianDescType d_type)
		{
			desc_type = d_type;
		}
		
		/// <summary>
		/// Clearing guardian makes the next Setup(Guardian) rebuild fully, even for the same
		/// instance. The revision ids are not reset.
		/// </summary>
		public void Reset()
		{
			guardian = null;
			guardian_stone = null;
		}

		/// <summary>
		/// parent_item is kept for the button handlers and selection notices. A guardian takes
		/// priority over a stone when the item holds both.
		/// </summary>
		public void Setup(UI_Guardian_Item item)
		{
			parent_item = item;
			
			if(item.GetGuardian() != null)
			{
				Setup(item.GetGuardian());
			}
			else if(item.GetGuardianStone() != null)
			{
				Setup(item.GetGuardianStone());
			}

			// The Inventory, Guardian and PvP branches do the same thing. The register button
			// starts enabled and drawn with the basic shader. If the guardian's uid is in the
			// selected deck, it offers to disarm with a red frame. Otherwise it offers to join,
			// but it is grayed out if any deck guardian shares the same RefId. Example: the deck
			// holds uid 10 with RefId 500, so uid 22 with RefId 500 gets a disabled button.
			if (desc_type == GuardianDescType.Inventory)
			{
				if (item.GetGuardian() != null)
				{
					var character	= MainControl.instance.GetCharModel().char_data;
					var deck		= character.GetSkillSelected().GetGuardians();

					btn_select_register.btn_enable = true;
					frame_btn_register.SetShader(Shader.Find("DSCommon/UI/Basic"));
					
					if(deck.Contains(item.GetGuardian().GuardianUid) == true)
					{
						txt_select_register.SetText(MultiLangTable.GetString("INVENTORY_GUARDIAN_DISARMED"));
						frame_btn_register.SetTexture(UI_GuardianBox.instance.frame_btn_red);
					}
					else
					{
						var	guardian_slot	= GarriNexSandBox.instance.GetGameUserInfo().GetUserGuardianSlot();
						
						txt_select_register.SetText(MultiLangTable.GetString("INVENTORY_GUARDIAN_INFO_BUTTON_JOIN"));
						frame_btn_register.SetTexture(UI_GuardianBox.instance.frame_btn_normal);
						
						// The loop does not break, so a second match just applies the same
						// disabled state again.
						foreach (var	it in deck)
						{
							var	reg_guardian	= guardian_slot.FindByUid(it);
						
							if( reg_guardian != null && reg_guardian.RefId == item.GetGuardian().RefId)
							{
								btn_select_register.btn_enable = false;
								frame_btn_register.SetShader(Shader.Find("DSCommon/UI/Grayscale"));
							}
						}
					}
				}
			}
			else if (desc_type == GuardianDescType.Guardian)
			{
				if(item.GetGuardian() != null)
				{
					var character	= MainControl.instance.GetCharModel().char_data;
					var deck		= character.GetSkillSelected().GetGuardians();

					btn_select_register.btn_enable = true;
					frame_btn_register.SetShader(Shader.Find("DSCommon/UI/Basic"));
					
					if(deck.Contains(item.GetGuardian().GuardianUid) == true)
					{
						txt_select_register.SetText(MultiLangTable.GetString("INVENTORY_GUARDIAN_DISARMED"));
						frame_btn_register.SetTexture(UI_GuardianBox.instance.frame_btn_red);
					}
					else
					{
						var	guardian_slot	= GarriNexSandBox.instance.GetGameUserInfo().GetUserGuardianSlot();
						
						txt_select_register.SetText(MultiLangTable.GetString("INVENTORY_GUARDIAN_INFO_BUTTON_JOIN"));
						frame_btn_register.SetTexture(UI_GuardianBox.instance.frame_btn_normal);
						
						foreach (var	it in deck)
						{
							var	reg_guardian	= guardian_slot.FindByUid(it);
							
							if(reg_guardian != null && reg_guardian.RefId == item.GetGuardian().RefId)
							{
								btn_select_register.btn_enable = false;
								
								frame_btn_register.SetShader(Shader.Find("DSCommon/UI/Grayscale"));
							}
						}
					}
				}
			}
			else if (desc_type == GuardianDescType.PvP)
			{
				if(item.GetGuardian() != null)
				{
					var character	= MainControl.instance.GetCharModel().char_data;
					var deck		= character.GetSkillSelected().GetGuardians();

					btn_select_register.btn_enable = true;
					frame_btn_register.SetShader(Shader.Find("DSCommon/UI/Basic"));
					
					if(deck.Contains(item.GetGuardian().GuardianUid) == true)
					{
						txt_select_register.SetText(MultiLangTable.GetString("INVENTORY_GUARDIAN_DISARMED"));
						frame_btn_register.SetTexture(UI_GuardianBox.instance.frame_btn_red);
					}
					else
					{
						var	guardian_slot	= GarriNexSandBox.instance.GetGameUserInfo().GetUserGuardianSlot();
						
						txt_select_register.SetText(MultiLangTable.GetString("INVENTORY_GUARDIAN_INFO_BUTTON_JOIN"));
						frame_btn_register.SetTexture(UI_GuardianBox.instance.frame_btn_normal);
						
						foreach (var	it in deck)
						{
							var	reg_guardian	= guardian_slot.FindByUid(it);
							
							if(reg_guardian != null && reg_guardian.RefId == item.GetGuardian().RefId)
							{
								btn_select_register.btn_enable = false;
								
								frame_btn_register.SetShader(Shader.Find("DSCommon/UI/Grayscale"));
							}
						}
					}
				}
			}

			// Stones use a fixed height that is applied after Setup(GameItem) has run. Guardian
			// heights come from RefreshDescSize instead.
			if (item.GetGuardianStone() != null)
			{
				Vector2	size;
				
				size		= new Vector2();
				size.x		= init_pos_board.x;
				size.y		= ref_item_base_height;
				
				board.SetSize(size);
				
				total_height	= base_height	= ref_item_scroll_height;
			}
		}

		/// <summary>
		/// Also caches cur_character, which OnBtnSelectRegister later uses to save the deck. The
		/// enchant button is hidden in every mode, and the register button is shown only for
		/// Inventory, Guardian and PvP.
		/// </summary>
		public void SetShowType()
		{
			if (MainControl.instance != null) cur_character = MainControl.instance.GetCharModel().char_data;
		
			if(btn_select_enchant != null) btn_select_enchant.gameObject.SetActive(false);
			
			if (desc_type == GuardianDescType.Inventory)
			{
				if(btn_select_register != null) 
				{
					btn_select_register.gameObject.SetActive(true);
				}
			}
			else if (desc_type == GuardianDescType.Book)
			{
				if(btn_select_register != null) btn_select_register.gameObject.SetActive(false);
			}
			else if (desc_type == GuardianDescType.Guardian)
			{
				if(btn_select_register != null) btn_select_register.gameObject.SetActive(true);
			}
			else if (desc_type == GuardianDescType.PvP)
			{
				if(btn_select_register != null)  btn_select_register.gameObject.SetActive(true);
			}
			else
			{
				if(btn_select_register) btn_select_register.gameObject.SetActive(false);
			}
		}
		
		/// <summary>
		/// slotid is 1-based. The loop walks the evolvable grades and returns the first one whose
		/// reference id in that slot differs from cur_skill_id, as a new SkillActive of g. Example:
		/// the slot holds 1001, grade 4 also lists 1001 and grade 5 lists 1050, so the result is
		/// skill 1050 with grade 5. It returns false with null and 0 when every grade keeps the
		/// same id.
		/// </summary>
		private bool GetGuardianNext(Guardian g, int slotid, long cur_skill_id, out SkillActive next_skill, out int grade)
		{
			foreach (var grade_skill in evolvable_akills.Values)
			{
				if (grade_skill.skill_ref[slotid - 1] != cur_skill_id)
				{
					grade = grade_skill.grade;
					
					next_skill = new SkillActive(g);
					next_skill.Init(grade_skill.skill_ref[slotid - 1], 1);
					
					return true;
				}
			}

			next_skill = null;
			grade = 0;
			
			return false;
		}

		/// <summary>
		/// Rebuilds the table from the grade above the current one, moving up until the evolution
		/// group has no record for a grade. A missing grade therefore ends the scan. Example: a
		/// grade 3 guardian whose group has grades 4 and 5 gets entries 4 and 5.
		/// </summary>
		public void BuildEvolvSkill(Guardian g)
		{
			int cur_grade= g.GetGrade();
			
			evolvable_akills.Clear();
			
			int target_grade = g.GetGrade() + 1;
			// 진화시킬 Guardian이 있는지 보고,
			// 있다면 Evolve Skill Ref ID를 구한다.
			while (true)
			{
				RefGuardian.RefGuardian_Record evolution_guardian = RefGuardian.GetInstance().GetGuardianByEvolutionGroup(g.GetEvolutionGroupID(), target_grade);
				
				if (evolution_guardian == null)
					break;

				EvolveSkill evolve_skills = new EvolveSkill();

				evolve_skills.grade = target_grade;
				evolve_skills.skill_ref[0] = (int)evolution_guardian.skill_id1;
				evolve_skills.skill_ref[1] = (int)evolution_guardian.skill_id2;
				evolve_skills.skill_ref[2] = (int)evolution_guardian.skill_id3;

				
				// Keys can't repeat because target_grade goes up by one on each pass.
				evolvable_akills.Add(target_grade, evolve_skills);
				
				target_grade++;
			}
			
			return;
		}
		
		/// <summary>
		/// Showing the same guardian again only refreshes the tooltip and keeps the current
		/// selection. Later data changes on that instance are picked up by Check_n_Refresh.
		/// </summary>
		public void Setup(Guardian g)
		{
			if (guardian == g)
			{
				RefreshSkillTooltip();

				return;
			}
			
			if (root_sub_opt != null) root_sub_opt.gameObject.SetActive(false);
			if (root_rune_skills != null) root_rune_skills.gameObject.SetActive(true);
			if (board_tooltip != null) board_tooltip.gameObject.SetActive(true);

			guardian		= g;
			guardian_stone	= null;

			default_board.gameObject.SetActive(true);
			if (item_info_board != null) item_info_board.gameObject.SetActive(false);
			if (rune_info_board != null) rune_info_board.gameObject.SetActive(false);

			// Only owned guardians (nonzero uid) go through SetShowType. For others, the register
			// button keeps its earlier state and cur_character is not refreshed.
			if (guardian.GuardianUid != 0) SetShowType();
			
			byte	skill_limit_index	= 0;
			
			// Hides the first four skill icons, so equip_guardian_skill needs at least four
			// entries.
			for (byte i = 0; i < 4; ++i)
			{
				equip_guardian_skill[i].gameObject.SetActive(false);
			}

			// In this branch, slot i always maps to icon i-1. An icon is visible if the slot has a
			// current skill, a later evolution skill, or both, and hidden slots leave gaps. The
			// leader mark follows slot 1.
			if (VersionConfig.IsPatchApplied("guardian_evolve") == true)
			{
				//진화 그룹 스킬 정보 먼저 구축
				BuildEvolvSkill(g);

				//아이템별 확인 할 내용
				int grade;
				int shown_count = 0;
				
				for (int i = 1; i < 4; i++)
				{
					SkillActive sk = null;
					SkillActive gsk = g.GetSkill(i);
					
					long sk_id = 0;
					
					bool is_shown = false;
					
					//기본적으로 넣는다.
					if (gsk != null)
					{
						sk_id = gsk.GetSkillID();
						equip_guardian_skill[i - 1].Setup(gsk);

						// Clears any next skill left from an earlier guardian before the evolution
						// lookup below.
						equip_guardian_skill[i - 1].SetupNext(null, 0);
						is_shown = true;
					}
					else
					{
						equip_guardian_skill[i - 1].MakeEmpty();
					}
					
					//슬롯에 있는 것, 없는 것 둘 다 축스킬일 수 있으므로 반드시 실행
					if (GetGuardianNext(g, i, sk_id, out sk, out grade) == true)
					{
						equip_guardian_skill[i - 1].SetupNext(sk, grade);
						is_shown = true;
					}

					equip_guardian_skill[i - 1].gameObject.SetActive(is_shown);

					if (is_shown == true)
					{
						++shown_count;
					}
					
					if (i == 1)
					{
						ms_icon_leader.gameObject.SetActive(is_shown);
					}
				}
				
				// Positions the icon row by the number of visible icons. Example: two visible
				// icons use skill_icon_pos[1].
				if (shown_count == 0)
				{
					skill_icon_root.transform.localPosition	= skill_icon_pos[0];
				}
				else
				{
					skill_icon_root.transform.localPosition	= skill_icon_pos[shown_count - 1];
				}
				
				// Hides every icon past the three skill slots; icons 0 to 2 were already set by
				// their own slot above.
				for (int k = 3; k < equip_guardian_skill.Length; k++)
				{
					equip_guardian_skill[k].gameObject.SetActive(false);
				}
			}
			else
			{
				// The branch without the patch packs the present skills into consecutive icons.
				// Example: skills in slots 1 and 3 fill icons 0 and 1, and the row uses
				// skill_icon_pos[1].
				for (byte i = 1; i <= 3; ++i)
				{
					var	skill_active	= g.GetSkill(i);

					if(i == 1)
					{
						if(skill_active != null)
						{
							ms_icon_leader.gameObject.SetActive(true);
						}
						else
						{
							ms_icon_leader.gameObject.SetActive(false);
						}
					}

					if (skill_active != null)
					{
						equip_guardian_skill[skill_limit_index].gameObject.SetActive(true);
						
						equip_guardian_skill[skill_limit_index].Setup(skill_active);
						
						MeshSprite ms = equip_guardian_skill[skill_limit_index].GetComponent<MeshSprite>();
						
						ms.SetTexture(skill_active.GetIconTexturePath(), TelteLor.Scene.AssetType.etc);
						
						++skill_limit_index;
					}
				}
				
				skill_icon_root.transform.localPosition	= skill_icon_pos[skill_limit_index == 0 ? 0 : skill_limit_index-1];
			}

			// On the guardian box screen, the sell button is relabelled as a rune menu button, and
			// OnBtnSellGuardian opens that menu. On other screens, selling is disabled for grade
			// LEGEND and above. The frame block also sets btn_sell_guardian, so the button must
			// exist whenever the frame does.
			if (desc_type == GuardianDescType.Guardian)
			{
				if (mltxt_btn_sell_guardian != null) mltxt_btn_sell_guardian.text_id = "MENU_RUNE";
			}
			else
			{
				if (btn_sell_guardian != null) 
				{
					if (g.GetGrade() >= StaticDataType.Guardian.GuardianGrade.LEGEND)
					{
						btn_sell_guardian.btn_enable = false;
					}
					else
					{
						btn_sell_guardian.btn_enable = true;
					}
				}
				
				if(frame_btn_sell_guardian != null)
				{
					if(g.GetGrade() >= StaticDataType.Guardian.GuardianGrade.LEGEND)
					{
						frame_btn_sell_guardian.SetShader(Shader.Find("DSCommon/UI/Grayscale"));
						
						btn_sell_guardian.btn_enable = false;
					}
					else
					{
						frame_btn_sell_guardian.SetShader(Shader.Find("DSCommon/UI/Basic"));
						
						btn_sell_guardian.btn_enable = true;
					}
				}
			}
			
			// Rune slot numbers are 1-based. Slots within the guardian's maximum show as locked,
			// equipped or empty, and icons past that maximum are hidden.
			int max_equip_slot = g.GetMaxEquipSlot();
			for (int i = 0; i < equip_guardian_rune.Length; i++)
			{
				int	slot	= i + 1;
				
				if (i < max_equip_slot)
				{
					if (g.IsLockEquipItemSlot((short)slot))
					{
						equip_guardian_rune[i].gameObject.SetActive(true);
						
						equip_guardian_rune[i].MakeEmpty();
						
						equip_guardian_rune[i].skill_icon.SetTexture(tex_lock_rune_slot);
					}
					else
					{
						var	gi	= g.GetEquipedItem((short)slot);

						if (gi != null)
						{
							equip_guardian_rune[i].gameObject.SetActive(true);
							
							equip_guardian_rune[i].Setup(gi);
						}
						else
						{
							equip_guardian_rune[i].gameObject.SetActive(true);
							
							equip_guardian_rune[i].MakeEmpty();
							
							equip_guardian_rune[i].skill_icon.SetTexture(tex_empty_rune_slot);
						}
					}
				}
				else
				{
					equip_guardian_rune[i].gameObject.SetActive(false);
				}
			}

			// With a rune icon row, nothing is selected and the tooltip starts closed. Without
			// one, the first skill icon is selected so its description shows at once.
			RefreshData();

			if (root_rune_skills != null)
			{
				cur_icon = null;
			}
			else
			{
				cur_icon = equip_guardian_skill[0];
			}

			RefreshSkillTooltip();
		}

		/// <summary>
		/// Clears guardian so that RefreshData takes the item branch, and marks the item as
		/// confirmed. Both info boards must be assigned. The board height is not changed here.
		/// </summary>
		public void Setup(GameItem i)
		{
			guardian_stone	= null;
			guardian		= null;
			
			if (!i.ConfirmedItem)
				i.ConfirmedItem = true;
			
			guardian_stone = i;

			default_board.gameObject.SetActive(false);
			
			if(i.GetItemType() == (byte)ItemType.RUNE) 
			{
				rune_info_board.gameObject.SetActive(true);
				item_info_board.gameObject.SetActive(false);
			}
			else
			{
				rune_info_board.gameObject.SetActive(false);
				item_info_board.gameObject.SetActive(true);
			}

			SetShowType();
			
			RefreshData();
		}

		public override void Update()
		{
			base.Update();

			ProcessInput();

			Check_n_Refresh();
		}
		
		/// <summary>
		/// A press records the icon under the touch unless one is already pending. A release on the
		/// same collider commits it; any other release only cancels. Tapping the selected icon
		/// again deselects it, but only when a rune icon row exists. Tapping a different icon
		/// selects it and notifies either board_owner or the first matching screen in the order
		/// below.
		/// </summary>
		private void ProcessInput()
		{
			TouchData down_state = InputModule.SingleTouchDown();
			if (down_state != null)
			{
				Collider col = InputModule.HitCollider(down_state.pos);
				
				if (col != null && down_icon == null)
				{
					down_icon = FindIcon(col);
				}
			}
			
			TouchData up_state = InputModule.SingleTouchUp();
			if (up_state != null)
			{
				Collider col = InputModule.HitCollider(up_state.pos);

				if (down_icon != null)
				{
					if (col != null && down_icon.col == col)
					{
						if (cur_icon == down_icon)
						{
							if (root_rune_skills != null)
							{
								cur_icon = null;
											
								root_tooltip.SetActive(false);
								select_arrow.gameObject.SetActive(false);

								RefreshSkillTooltip();

								if (board_owner != null)
								{
									// Called after RefreshSkillTooltip has recomputed total_height
									// for the new layout.
									board_owner.ReAttachDesc(this);
								}
								else if (UI_Select_Friend_Guardian.instance.gameObject.activeSelf)
								{
									UI_Select_Friend_Guardian.instance.RefreshFriendSlot();
								}
							}
						}
						else
						{
							cur_icon = down_icon;
							
							RefreshSkillTooltip();

							if (board_owner != null)
							{
								board_owner.ReAttachDesc(this);
							}
							else if(desc_type == GuardianDescType.Book && UI_GuardianBook.instance != null)
							{
								UI_GuardianBook.instance.OnSelChanged(parent_item);
							}
							else if (desc_type == GuardianDescType.Guardian && UI_GuardianBox.instance != null)
							{
								UI_GuardianBox.instance.guardian.OnSlotSelChanged(parent_item);
							}
							else if (desc_type == GuardianDescType.Inventory && UI_Inventory.instance != null)
							{
								UI_Inventory.instance.guardian_board.OnSlotSelChanged(parent_item);
							}
							else if (UI_Select_Friend_Guardian.instance.gameObject.activeSelf)
							{
								UI_Select_Friend_Guardian.instance.RefreshFriendSlot();
								
								cur_icon						= down_icon;
		
								RefreshSkillTooltip();
							}
							else if (desc_type == GuardianDescType.PvP && UI_PvP.instance != null)
							{
								UI_PvP.instance.guardian_board.OnSlotSelChanged(parent_item);
							}
							else if (desc_type == GuardianDescType.Mix && UI_GuardianMix.instance != null)
							{
								UI_GuardianMix.instance.OnSelChanged(parent_item);
							}
						}
					}

					down_icon = null;
				}
			}
		}
		
		/// <summary>
		/// Skill icons are checked first. Rune icons match only when a rune is equipped, so empty
		/// or locked rune slots can't be selected.
		/// </summary>
		private UI_Equip_Guardian_Skill FindIcon(Collider col)
		{
			foreach (var skill in equip_guardian_skill)
			{
				if (skill != null && skill.col == col)
				{
					return skill;
				}
			}

			foreach (var item in equip_guardian_rune)
			{
				if (item != null && item.col == col && item.GetEquipedItem() != null)
				{
					return item;
				}
			}
			
			return null;
		}
		
		/// <summary>
		/// Polled every frame. RefreshData stores the new revision, so each change causes one
		/// redraw, and the guardian is checked before the stone.
		/// </summary>
		public void Check_n_Refresh()
		{
			if (guardian != null && guardian_revision_id != guardian.revision)
			{
				RefreshData();
			}
			else if (guardian_stone != null && item_revision_id != guardian_stone.revision)
			{
				RefreshData();
			}
		}
		
		public void RefreshData()
		{
			if (guardian != null)
			{
				guardian_revision_id = guardian.revision;
				guardian_name.SetText(guardian.GetName());
				
				// At the level cap, the level line shows just the maximum; otherwise it shows
				// current and maximum.
				if (guardian.Level == guardian.MaxLevel)
				{
					guardian_level.SetText( MultiLangTable.GetString("GUARDIAN_DESC_ICON_LEVEL_MAX_V2", guardian.MaxLevel.ToString()));
				}
				else
				{
					guardian_level.SetText( MultiLangTable.GetString("GUARDIAN_DESC_LEVEL",
																	guardian.Level.ToString(),
																	guardian.MaxLevel.ToString()));
				}
				
				// The enchant line, such as "+3", is shown only for enchant levels above zero.
				if (guardian.EnchantedLevel > 0)
				{
					txt_enchant_level.gameObject.SetActive(true);
					txt_enchant_level.SetText(string.Format("+{0}", guardian.EnchantedLevel));
				}
				else
				{
					txt_enchant_level.gameObject.SetActive(false);
				}

				if (txt_grade != null) txt_grade.gameObject.SetActive(false);

				if (ms_icon_star != null)
				{
					ms_icon_star.Setup(guardian.GetGrade());
				}
				
				// With the evolve patch, the class type name and frame are shown; otherwise the
				// older guardian type name and frame are.
				if (VersionConfig.IsPatchApplied("guardian_evolve") == true)
				{
					txt_guardian_type.SetText(Guardian.GetGuardianClassTypeName(guardian.GetGuardianClassType()));
					ms_guardian_type.SetTexture(Guardian.GetGuardianClassTypeFrame(guardian.GetGuardianClassType()), TelteLor.Scene.AssetType.etc);
				}
				else
				{
					txt_guardian_type.SetText(Guardian.GetGuardianTypeName(guardian.GetGuardianType()));
					ms_guardian_type.SetTexture(Guardian.GetGuardianTypeFrame(guardian.GetGuardianType()), TelteLor.Scene.AssetType.etc);
				}

				// N0 formats with group separators and no decimals.
				txt_attack.SetText(guardian.GetGuardianBaseAttack().ToString("N0"));
				txt_shield.SetText(guardian.GetGuardianBaseShield().ToString("N0"));

				if(txt_attack_add != null && txt_shield_add != null)
				{
					if(guardian.GetGuardianEnchantedAttack() > 0)
					{
						txt_attack_add.gameObject.SetActive(true);
						txt_attack_add.SetText(string.Format("+{0}",guardian.GetGuardianEnchantedAttack()));
					}
					else
					{
						txt_attack_add.gameObject.SetActive(false);
					}

					if(guardian.GetGuardianEnchantedShield() > 0)
					{
						txt_shield_add.gameObject.SetActive(true);
						txt_shield_add.SetText(string.Format("+{0}",guardian.GetGuardianEnchantedShield()));
					}
					else
					{
						txt_shield_add.gameObject.SetActive(false);
					}
				}
				
				txt_cost.SetText(guardian.GetCost().ToString());
				
				if (exp_gauge != null)
				{
					// Level curve rows are keyed "garrinex_type:level". The gauge shows progress
					// inside the current level. Example: level needs 100, next needs 250, exp 160
					// gives (160-100)/(250-100) = 0.4.
					int level_exp_code = (int)RefGuardian.GetInstance()._table_data[guardian.RefId].garrinex_type;
					
					// At the maximum level, the gauge is full and the curve rows are not read. A
					// negative ratio is raised to 0, and there is no upper limit.
					if (guardian.MaxLevel > guardian.Level)
					{
						string cur_key = string.Format("{0}:{1}", level_exp_code, guardian.Level);
						string next_key = string.Format("{0}:{1}", level_exp_code, guardian.Level + 1);
						
						long cur_exp = RefGuardianGarrinexCurve.GetInstance()._table_data[cur_key].require_exp;
						
						long next_exp = RefGuardianGarrinexCurve.GetInstance()._table_data[next_key].require_exp;
						
						next_exp		= next_exp - cur_exp;
						cur_exp			= guardian.Exp - cur_exp;

						float gage_rate = (float)cur_exp / (float)next_exp;
						
						if (gage_rate < 0)
							gage_rate = 0;
						
						exp_gauge.SetGaugeNow(gage_rate);
					}
					else
					{
						exp_gauge.SetGaugeNow(1);
					}
					
					// This label always shows the maximum level, whatever the current level is.
					txt_exp.SetText(string.Format("MAX Level: {0}", guardian.MaxLevel));
				}
			}
			else if (guardian_stone != null)
			{
				item_revision_id = guardian_stone.revision;
				
				if(guardian_stone.GetItemType() == (byte)ItemType.RUNE)
				{
					rune_name.SetText(guardian_stone.GetName());

					string enchant_level_str = string.Format("{0} {1}/{2}",
															 MultiLangTable.GetString("INVENTORY_ITEM_ENCHANT_LEVEL"),
															 guardian_stone.EnchantedLevel,
															 guardian_stone.MaxEnchantableLevel);

					rune_level.SetText(enchant_level_str);		
					
					ms_icon_star.gameObject.SetActive(true);
					ms_icon_star.Setup(guardian_stone.GetGrade());
					
					// The rune gauge shows progress within the current enchant level, with a base
					// of 0 at enchant level 0. Example: 300 needed for this level, 700 for the
					// next and 500 exp gives (500-300)/(700-300) = 0.5. At the maximum level, the
					// gauge is full.
					if (guardian_stone.EnchantedLevel < guardian_stone.MaxEnchantableLevel)
					{
						long cur_exp	= 0;
						
						if (guardian_stone.EnchantedLevel > 0)
							cur_exp		= RefEnchantLevelExp.GetInstance()._table_data[guardian_stone.GetItemGarrinexDataKey((int)GarrinexRefItemProperty.Enchant)].exp;
						
						long next_exp	= RefEnchantLevelExp.GetInstance()._table_data[guardian_stone.GetItemGarrinexDataKey((int)GarrinexRefItemProperty.NextEnchant)].exp;
						
						next_exp		= next_exp - cur_exp;
						cur_exp			= guardian_stone.Exp - cur_exp;

						if (cur_exp == 0)
						{
							rune_exp_guage.SetGaugeNow(0);
						}
						else
						{
							float gage_rate = (float)cur_exp / (float)next_exp;
							
							rune_exp_guage.SetGaugeNow(gage_rate);
						}
					}
					else
					{
						rune_exp_guage.SetGaugeNow(1);
					}
					
					// The red warning colors apply only while the guardian box is in rune equip
					// mode, and UI_GuardianBox.instance must exist even in other modes.
					if (UI_GuardianBox.instance.GetCurShowType() == UI_GuardianBox.ShowType.RuneEquip)
					{
						if (UI_GuardianBox.instance.rune_equip.IsBlockEquipByType(guardian_stone) == true)
						{
							rune_type.SetColor(rune_type_color[0]);
						}
						else
						{
							rune_type.SetColor(rune_type_color[1]);
						}
						
						if (UI_GuardianBox.instance.rune_equip.IsBlockEquipByShape(guardian_stone) == true)
						{
							rune_socket.SetColor(rune_shape_color[0]);
						}
						else
						{
							rune_socket.SetColor(rune_shape_color[1]);
						}
					}
					else
					{
						rune_type.SetColor(rune_type_color[1]);
						rune_socket.SetColor(rune_shape_color[1]);
					}
				
					rune_type.SetText(Guardian.GetGuardianTypeName(guardian_stone.GetRefItem().available_class));
					
					rune_socket.SetText(guardian_stone.GetRuneSlotString());

					// Rune options are numbered 1 to 5 and go to items_sub_options[0..4], so the
					// array needs five entries.
					for (int i = 0; i < 5; i++)
					{
						GameItemOption opt = guardian_stone.GetItemOption(i + 1);

						items_sub_options[i].Setup(opt, guardian_stone.EnchantedLevel);
					}

					if (board_btn_rune_item_enchant != null)
					{
						// The enchant button is disabled and grayed out once the rune reaches its
						// maximum enchant level.
						if (guardian_stone.EnchantedLevel == guardian_stone.MaxEnchantableLevel)
						{
							btn_rune_item_enchant.btn_enable = false;
							board_btn_rune_item_enchant.SetShader(Shader.Find("DSCommon/UI/Grayscale"));
						}
						else
						{
							btn_rune_item_enchant.btn_enable = true;
							board_btn_rune_item_enchant.SetShader(Shader.Find("DSCommon/UI/Basic"));
						}
					}
				}
				else
				{
					// Items other than runes show a name, a description and a grade name, and the
					// star row is cleared.
					guardian_stone_name.SetText(guardian_stone.GetName());
					guardian_stone_desc.SetText(guardian_stone.GetDesc());
					
					if (ms_icon_star != null)
					{
						ms_icon_star.ClearList();
					}

					txt_grade.gameObject.SetActive(true);

					txt_grade.SetText(guardian_stone.GetItemGradeName());
					
					// Only the listed material and stone types show the extra info line, which
					// repeats the grade name.
					if (guardian_stone.GetItemType() == (byte)ItemType.EVOLVE_MATERIAL ||
						guardian_stone.GetItemType() == (byte)ItemType.ENCHANT_MATERIAL ||
						guardian_stone.GetItemType() == (byte)ItemType.FUSION_MATERIAL ||
						guardian_stone.GetItemType() == (byte)ItemType.TEST_STONE ||
						guardian_stone.GetItemType() == (byte)ItemType.GUARANTEE_USE)
					{
						guardian_season_info.gameObject.SetActive(true);
						guardian_season_info.SetText(guardian_stone.GetItemGradeName());
					}
					else 
					{
						guardian_season_info.gameObject.SetActive(false);
					}
				}
			}
		}

		/// <summary>
		/// Returns the height last set by RefreshDescSize or by the stone path in
		/// Setup(UI_Guardian_Item).
		/// </summary>
		public float GetHeight()
		{
			return total_height;
		}

		/// <summary>
		/// Runs as a coroutine. The host screen is first messaged to update its slot. Next, the
		/// deck ids are copied from the screen's slots: ids 1 and 2 are active skills, 3 is zero,
		/// and 4 to 6 are guardian uids. The deck is then saved with a server request. LayerUp is
		/// paired with one LayerDown on every path. A failed save shows an error popup and skips
		/// the refresh steps.
		/// </summary>
		private IEnumerator OnBtnSelectRegister()
		{
			if(desc_type == GuardianDescType.Inventory)
			{
				UI_Equip.instance.gameObject.SendMessage("OnSelectedGuardianSlot", parent_item);
				UI_Inventory.instance.guardian_board.RefreshLocalRegisteredState();
				
				InputModule.LayerUp();
				
				if(UI_Equip.instance != null && UI_Equip.instance.gameObject.activeSelf == true)
				{
					cur_character.GetSkillSelected().SetSelectedId(1, UI_Equip.instance.deck_slots[0].GetSkillActive() != null ? UI_Equip.instance.deck_slots[0].GetSkillActive().GetSkillID() : 0);
					cur_character.GetSkillSelected().SetSelectedId(2, UI_Equip.instance.deck_slots[1].GetSkillActive() != null ? UI_Equip.instance.deck_slots[1].GetSkillActive().GetSkillID() : 0);
					cur_character.GetSkillSelected().SetSelectedId(3, 0);
					cur_character.GetSkillSelected().SetSelectedId(4, UI_Equip.instance.deck_slots[2].GetGuardian() != null ? UI_Equip.instance.deck_slots[2].GetGuardian().GuardianUid : 0);
					cur_character.GetSkillSelected().SetSelectedId(5, UI_Equip.instance.deck_slots[3].GetGuardian() != null ? UI_Equip.instance.deck_slots[3].GetGuardian().GuardianUid : 0);
					cur_character.GetSkillSelected().SetSelectedId(6, UI_Equip.instance.deck_slots[4].GetGuardian() != null ? UI_Equip.instance.deck_slots[4].GetGuardian().GuardianUid : 0);

					var	equip_result		= new JsonDic();

					// Waits for the request; the result is written into equip_result, and any
					// value other than "ok" counts as failure.
					yield return GarriNexSandBox.instance.SavePcSkillSelectedReq( 1, cur_character.GetSkillSelected().GetDeck(), equip_result);

					if( equip_result.GetString("result") != "ok" )
					{
						InputModule.LayerDown();
						
						UI_Popup.Spawn_CommonSendReqError(equip_result.GetString("result"));
						
						yield break;
					}
					else
					{
						UI_Equip.instance.RefreshMiniStat();
						UI_Inventory.instance.guardian_board.RefreshRegisteredState();
					}
				}
				
				InputModule.LayerDown();
				UI_Inventory.instance.guardian_board.OnSameSlotSelClicked();
			}
			else if(desc_type == GuardianDescType.Guardian)
			{
				// The guardian box saves only the guardian ids 4 to 6 and leaves the skill ids as
				// they are.
				UI_GuardianBox.instance.gameObject.SendMessage("OnRegisterGuardianSlot", parent_item);
				
				InputModule.LayerUp();
				
				cur_character.GetSkillSelected().SetSelectedId(4, UI_GuardianBox.instance.deck_slot_guardians[0].GetGuardian() != null ? UI_GuardianBox.instance.deck_slot_guardians[0].GetGuardian().GuardianUid : 0);
				cur_character.GetSkillSelected().SetSelectedId(5, UI_GuardianBox.instance.deck_slot_guardians[1].GetGuardian() != null ? UI_GuardianBox.instance.deck_slot_guardians[1].GetGuardian().GuardianUid : 0);
				cur_character.GetSkillSelected().SetSelectedId(6, UI_GuardianBox.instance.deck_slot_guardians[2].GetGuardian() != null ? UI_GuardianBox.instance.deck_slot_guardians[2].GetGuardian().GuardianUid : 0);

				var	equip_result = new JsonDic();
				
				yield return GarriNexSandBox.instance.SavePcSkillSelectedReq(1, cur_character.GetSkillSelected().GetDeck(), equip_result);
				
				if (equip_result.GetString("result") != "ok")
				{
					InputModule.LayerDown();
					
					UI_Popup.Spawn_CommonSendReqError(equip_result.GetString("result"));
					
					yield break;
				}
				else
				{
					// Running Setup again flips the register button between the join and disarm
					// labels after a successful save.
					Setup(parent_item);
					
					UI_GuardianBox.instance.RefreshCost();
					UI_GuardianBox.instance.guardian.RefreshRegisteredState();
		
					UI_GuardianBox.instance.deck_slot_desc.gameObject.SetActive(false);
					UI_GuardianBox.instance.SetGuardianEmptySlot(false);
		
					if (!UI_CashSummon.instance.gameObject.activeSelf)
						UI_CashSummon.instance.gameObject.SetActive(true);
				}
				
				InputModule.LayerDown();
			}
			else if(desc_type == GuardianDescType.PvP)
			{
				UI_PvP.instance.gameObject.SendMessage("OnSelectedGuardianSlot", parent_item);

				InputModule.LayerUp();
				
				if(UI_PvP.instance != null && UI_PvP.instance.gameObject.activeSelf == true)
				{
					cur_character.GetSkillSelected().SetSelectedId(1, UI_PvP.instance.pvp_deck_slots[0].GetSkillActive() != null ? UI_PvP.instance.pvp_deck_slots[0].GetSkillActive().GetSkillID() : 0);
					cur_character.GetSkillSelected().SetSelectedId(2, UI_PvP.instance.pvp_deck_slots[1].GetSkillActive() != null ? UI_PvP.instance.pvp_deck_slots[1].GetSkillActive().GetSkillID() : 0);
					cur_character.GetSkillSelected().SetSelectedId(3, 0);
					cur_character.GetSkillSelected().SetSelectedId(4, UI_PvP.instance.pvp_deck_slots[2].GetGuardian() != null ? UI_PvP.instance.pvp_deck_slots[2].GetGuardian().GuardianUid : 0);
					cur_character.GetSkillSelected().SetSelectedId(5, UI_PvP.instance.pvp_deck_slots[3].GetGuardian() != null ? UI_PvP.instance.pvp_deck_slots[3].GetGuardian().GuardianUid : 0);
					cur_character.GetSkillSelected().SetSelectedId(6, UI_PvP.instance.pvp_deck_slots[4].GetGuardian() != null ? UI_PvP.instance.pvp_deck_slots[4].GetGuardian().GuardianUid : 0);

					var	equip_result	= new JsonDic();

					yield return
						GarriNexSandBox.instance.SavePcSkillSelectedReq(1, cur_character.GetSkillSelected().GetDeck(), equip_result);

					if(equip_result.GetString("result") != "ok")
					{
						InputModule.LayerDown();

						UI_Popup.Spawn_CommonSendReqError(equip_result.GetString("result"));
						
						yield break;
					}
					else
					{
						UI_PvP.instance.guardian_board.RefreshRegisteredState();
						UI_PvP.instance.RefreshCost();
					}
					
					UI_PvP.instance.guardian_board.RefreshLocalRegisteredState();
				}
				
				InputModule.LayerDown();
				UI_PvP.instance.guardian_board.OnSameSlotSelClicked();
			}
		}

		/// <summary>
		/// Puts every material selection panel into its ready state, then tells the guardian box
		/// which slot was chosen.
		/// </summary>
		public void OnBtnSelectEnchant()
		{
			UI_RuneEnchant.instance.SetReadyMaterial();
			UI_RuneSocket.instance.SetReadyMaterial();
			UI_GuardianEnchant.instance.SetReadyMaterial();

			if(UI_GuardianFusion.IsActivateInstance == true)
				UI_GuardianFusion.instance.SetReadyMaterial();
			
			if(UI_GuardianEvolution.IsActivateInstance == true)
				UI_GuardianEvolution.instance.SetReadeyMaterial();

			UI_GuardianBox.instance.rune_equip.SetReadyMaterial();
			
			UI_GuardianBox.instance.gameObject.SendMessage("OnSelectedGuardianSlot", parent_item);
		}

		/// <summary>
		/// Outside the guardian box, a guardian that is in the selected deck can't be sold, and a
		/// popup is shown instead.
		/// </summary>
		void OnBtnSellGuardian()
		{
			if (desc_type == GuardianDescType.Guardian)
			{
				UI_GuardianBox.instance.RuneMenuOpen(guardian);
			}
			else
			{
				Guardian g = parent_item.GetGuardian();
				if (g == null)
					return;

				var	reg_deck	= MainControl.instance.GetCharModel().char_data.GetSkillSelected();
				if (reg_deck.IsSelectedSkillId(g.GuardianUid) == true)
				{
					UI_Popup.Spawn_EquipGuardian();
					return;
				}
				
				UI_Popup_Buy.Spawn_SellGuardian(parent_item.GetGuardian());
			}
		}

		/// <summary>
		/// Shared by both enchant buttons. On the guardian box, the target is the rune on the
		/// selected icon when a guardian is shown, or else the rune item itself. From the
		/// inventory, it closes the equip and inventory screens and moves the background to that
		/// guardian. Other modes only hide the fusion panel.
		/// </summary>
		void OnBtnRuneEnchant(ButtonControl b)
		{
			if(UI_GuardianFusion.instance.gameObject.activeSelf)
				UI_GuardianFusion.instance.Hide();
			
			GameItem	rune = null;
			switch (desc_type)
			{
				case GuardianDescType.Guardian:
					rune = parent_item.GetGuardianStone();
					
					if (rune == null && guardian == null)
						return;

					UI_RuneEnchant.instance.Show();
					
					if (guardian != null && cur_icon.GetEquipedItem() != null)
						UI_RuneEnchant.instance.SetTargetItem(cur_icon.GetEquipedItem(), guardian);
					else if (rune != null)
						UI_RuneEnchant.instance.SetTargetItem(rune, guardian);
					break;
				
				case GuardianDescType.Inventory:
					
					if (guardian == null)
						return;
					
					UI_Equip.instance.Hide();
					UI_Inventory.instance.Hide();

					BgManager.instance.ForceSwipe(SectionPos.Dock);
					BgManager.instance.MoveToGuardianDelay(guardian.GuardianUid, 0);
					break;
			}
		}
		
		/// <summary>
		/// Does nothing unless the item passed to Setup(UI_Guardian_Item) is a rune.
		/// </summary>
		public void OnRuneSell(ButtonControl b)
		{
			GameItem	rune = parent_item.GetGuardianStone();
			
			if (rune == null)
				return;

			UI_Popup_Buy.Spawn_SellRuneItem(rune);
		}
		
		/// <summary>
		/// Builds desc_block from the selected icon. Whether it ends up non-null decides the open
		/// or closed layout in RefreshDescSize.
		/// </summary>
		public void RefreshSkillTooltip()
		{
			if( cur_icon != null )
			{
				// Moves the selection edge under the selected icon so it sits on that icon.
				select_edge.transform.parent	= cur_icon.transform;
				select_edge.transform.localPosition	= Vector3.zero;
			}
			
			if (root_sub_opt != null) root_sub_opt.gameObject.SetActive(false);
			
			TextLabel.TextBlock	[]	desc_block	= null;
			
			int	setting_height	= 0;

			if (cur_icon != null)
			{
				var	skill			= cur_icon.GetSkillActive();
				var skill_next		= cur_icon.GetNextSkillActive();
				var open_grade		= cur_icon.GetNextOpenGrade();
				
				var	rune			= cur_icon.GetEquipedItem();
				var	shown_skill		= null as SkillActive;

				TextLabel.TextBlock	[]	skill_desc_block	= null;
				
				// The current skill is shown before the next evolution skill; a slot holding only
				// a future skill shows that one.
				if (skill != null)
				{
					shown_skill = skill;
				}
				else if (skill_next != null)
				{
					shown_skill = skill_next;
				}

				if(shown_skill != null)
				{
					skill_desc_block = shown_skill.GetSkillSelectDesc();
				}
				
				if( skill_desc_block != null )
				{
					desc_block	= skill_desc_block;
					
					//leader skill
					if (guardian != null)
					{
						bool is_leader_skill = false;
						
						if (VersionConfig.IsPatchApplied("guardian_evolve") == true)
						{
							if (skill != null)
							{
								is_leader_skill = guardian.IsLeaderSkill(skill.GetSkillID());
							}
							else if (skill_next != null)
							{
								is_leader_skill = guardian.IsEvolveLeaderSkill(skill_next.GetSkillID(), open_grade);
							}
						}
						else
						{
							if (skill != null)
							{
								is_leader_skill = guardian.IsLeaderSkill(skill.GetSkillID());
							}
						}

						if (is_leader_skill == true)
						{
							TextLabel.TextBlock [] leader_block = null;
							
							if (shown_skill.IsPassive() == true)
							{
								leader_block = TextLabel.MakeTextBlocks(string.Format("^6[{0} - {1}]\n", MultiLangTable.GetString("INVENTORY_ITEM_INFO_SKILL_LEADER"), MultiLangTable.GetString("INVENTORY_ITEM_INFO_SKILL_PASSIVE")));														
							}
							else
							{
								leader_block = TextLabel.MakeTextBlocks(string.Format("^6[{0}]\n", MultiLangTable.GetString("INVENTORY_ITEM_INFO_SKILL_LEADER")));
							}
							
							// The leader header goes in front of the skill text. Example: one
							// header block and three skill blocks give four blocks.
							desc_block = new TextLabel.TextBlock[skill_desc_block.Length + leader_block.Length];
							
							System.Array.Copy(leader_block, 0, desc_block, 0, leader_block.Length);
							System.Array.Copy(skill_desc_block, 0, desc_block, leader_block.Length, skill_desc_block.Length);
						}
					}

					// Only active skills get a cooldown line, in turns, added in yellow.
					if(shown_skill.IsPassive() == false)
					{
						var	txt_cool	= string.Format("\n{0}", MultiLangTable.GetString("INVENTORY_ITEM_INFO_COOLTURN", shown_skill.GetCoolTimeTurn().ToString()) );
						desc_block		= TextLabel.AddTail(desc_block, txt_cool, Color.yellow);
					}

					// A nonzero open_grade means evolution changes this slot. The line is yellow
					// when the current skill will be upgraded and red when the slot needs
					// evolution to unlock.
					if (VersionConfig.IsPatchApplied("guardian_evolve") == true && open_grade != 0)
					{
						if (skill != null)
						{
							string	txt_evolve		= string.Format("\n{0}", MultiLangTable.GetString("CAN_UPGRADE_SKILL_IN_GRADE", open_grade.ToString()) );
							desc_block		= TextLabel.AddTail(desc_block, txt_evolve, Color.yellow);
						}
						else
						{
							string	txt_evolve		= string.Format("\n{0}", MultiLangTable.GetString("NEED_EVOLUTION_SKILL", open_grade.ToString()) );
							desc_block		= TextLabel.AddTail(desc_block, txt_evolve, Color.red);
						}
					}
					
					txt_skill_desc.SetTextBlocks(desc_block);
					
					txt_skill_desc.MakeLetters();
				}
				else if (rune != null)
				{
					root_sub_opt.gameObject.SetActive(true);
					
					desc_block	= TextLabel.MakeTextBlocks(rune.GetDesc());
					
					txt_skill_desc.SetText(rune.GetName());
					
					for (int i = 0; i < 5; i++)
					{
						GameItemOption opt = rune.GetItemOption(i + 1);

						sub_options[i].Setup(opt, rune.EnchantedLevel);
					}
				}
				else if(cur_icon.GetSkillActive() != null && cur_icon.row_index == 1)
				{
					shown_skill = cur_icon.GetSkillActive();
					
					desc_block	= shown_skill.GetSkillSelectDesc();
					
					txt_skill_desc.SetTextBlocks(desc_block);
					txt_skill_desc.MakeLetters();
				}
			}
			
			// The rune enchant button is shown for icons outside row 0, and its state follows the
			// equipped rune's enchant level.
			if (btn_rune_enchant != null)
			{
				if (cur_icon != null && cur_icon.row_index != 0)
				{
					btn_rune_enchant.gameObject.SetActive(true);
					
					var i = cur_icon.GetEquipedItem();
					
					if (board_btn_rune_enchant != null)
					{
						if (i.EnchantedLevel == i.MaxEnchantableLevel)
						{
							btn_rune_enchant.btn_enable = false;
							board_btn_rune_enchant.SetShader(Shader.Find("DSCommon/UI/Grayscale"));
						}
						else
						{
							btn_rune_enchant.btn_enable = true;
							board_btn_rune_enchant.SetShader(Shader.Find("DSCommon/UI/Basic"));
						}
					}
				}
				else
				{
					btn_rune_enchant.gameObject.SetActive(false);
				}
			}

			RefreshDescSize(desc_block!=null);
		}

		/// <summary>
		/// use_desc switches between the open tooltip layout and the closed one. It toggles the
		/// selection edge and the description, and the operation buttons when not in grow-up mode.
		/// It reads guardian with no null check, so it is only called while a guardian is shown.
		/// </summary>
		public void RefreshDescSize(bool use_desc)
		{
			select_edge.gameObject.SetActive(use_desc);
			
			if (root_op_buttons != null)
			{
				if(UI_GuardianBox.instance.GetCurShowType() != UI_GuardianBox.ShowType.GrowUp)
					root_op_buttons.gameObject.SetActive(!use_desc);
				
				if(use_desc && btn_rune_enchant != null)
					btn_rune_enchant.gameObject.SetActive(( UI_GuardianBox.instance.GetCurShowType()==UI_GuardianBox.ShowType.RuneEquip && cur_icon.row_index == 1) );
			}

			txt_skill_desc.gameObject.SetActive(use_desc);
			
			Vector2	size		= new Vector2();
			
			int sub_slot_size	= guardian.GetMaxEquipSlot();

			Vector3	icon_pos = new Vector3();
			if (root_rune_skills != null)
			{
				// The rune icon row is positioned by slot count and hidden for guardians with no
				// equip slots. Example: three slots use rune_icon_pos[2].
				if (sub_slot_size != 0)
				{
					root_rune_skills.gameObject.SetActive(true);

					icon_pos.x = rune_icon_pos[sub_slot_size - 1].x;
					icon_pos.y = rune_icon_pos[sub_slot_size - 1].y;
					icon_pos.z = rune_icon_pos[sub_slot_size - 1].z;
				}
				else
				{
					root_rune_skills.gameObject.SetActive(false);
				}
			}

			// Only the height changes between layouts; the width stays as it was in Awake.
			size.x				= init_pos_board.x;

			if(use_desc)
			{
				if (root_rune_skills == null)
				{
					size.y			= ref_base_height[1];
					base_height		= ref_scroll_height[1];
				}
				else
				{
					// A row-0 selection moves the rune icons to the second y position, to make
					// room for its description.
					if (cur_icon.row_index == 0)
					{
						icon_pos.y = rune_icon_y_pos[1];
					}
					else
					{
						icon_pos.y = rune_icon_y_pos[0];
					}
					
					size.y			=	ref_base_height[3];
					base_height		=	ref_scroll_height[3];
					
				}
				//desc position
				txt_skill_desc.gameObject.transform.localPosition = skill_desc_pos[cur_icon.row_index];
			}
			else
			{
				if (root_rune_skills == null)
				{
					size.y			= ref_base_height[0];
					base_height		= ref_scroll_height[0];
				}
				else
				{
					icon_pos.y = rune_icon_y_pos[0];
					
					size.y			=	ref_base_height[2];
					base_height		=	ref_scroll_height[2];
				}
			}
			
			if (root_rune_skills != null) 
			{
				root_rune_skills.transform.localPosition = icon_pos;
			}
			
			// total_height matches the scroll height chosen above, and GetHeight reports it.
			board.SetSize(size);

			total_height	= base_height;
		}
	}
}
