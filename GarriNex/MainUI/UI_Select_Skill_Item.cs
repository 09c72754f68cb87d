/*
 * Displays one deck slot, filled either from an active skill through Setup(SkillActive) or from a
 * Guardian through Setup(Guardian), and returned to its empty look by Init, which the cancel
 * button also calls. Selection is only the visibility of img_select: OnSelected and OnDeselected
 * toggle it, and IsSelected reads it back. OnDown shrinks the slot and plays a touch sound, and
 * OnUp restores the scale recorded in Awake. IsValidSlot reports whether either the skill or the
 * guardian reference is held.
 */
using UnityEngine;
using TelteLor;
using TelteLor.UI;
using GarriNex.SandBox;

namespace GarriNex.MainUI
{
	public class UI_Select_Skill_Item : MonoBehaviour
	{
		// Serialized
		public Collider col;
		public MeshSprite board;
		public MeshSprite glass;
		public MeshSprite icon;
		public MeshSprite img_select;
		public MeshSprite type_frame;
		public MeshSpriteArray icon_star;
		public MeshSprite icon_single_star;

		public Texture tex_empty;

		public TextLabel level;
		public TextLabel cost;

		public TextLabel enchanted_level;

		public ButtonControl btn_cancel;

		/// <summary>
		/// Scale captured once in Awake; OnDown sets 95% of it and OnUp restores it, so repeated
		/// presses never compound the shrink.
		/// </summary>
		Vector3 or_scale;
		SkillActive pc_skill;
		Guardian guardian;

		public SkillActive GetSkillActive() 				{ return pc_skill; 	}
		public Guardian GetGuardian() 						{ return guardian; }

		/// <summary>
		/// Awake this instance.
		/// </summary>
		void Awake()
		{
			or_scale = transform.localScale;
			
			if (btn_cancel != null)
			{
				// The cancel button calls OnBtnCancel on this object by name, which clears the
				// slot through Init.
				btn_cancel.SetCallback(gameObject, "OnBtnCancel");
			}
		}

		/// <summary>
		/// Start this instance.
		/// </summary>
		void Start()
		{
		
		}

		void Update()
		{
		}

		/// <summary>
		/// Setup the specified ps.
		/// </summary>
		/// <param name="ps">Ps.</param>
		public void Setup(SkillActive ps)
		{
			// For skills, the cost and enchant labels are hidden and the level label shows the
			// skill level.
			icon.gameObject.SetActive(true);
			pc_skill = ps;

			if (glass != null)
			{
				glass.gameObject.SetActive(true);
			}

			if (pc_skill != null)
			{
				icon.SetTexture(pc_skill.GetIconTexturePath());
			}

			if(img_select != null)
			{
				img_select.gameObject.SetActive(false);
			}

			if(cost != null)
			{
				cost.gameObject.SetActive(false);
			}

			if (level != null)
			{
				level.gameObject.SetActive(true);
				// A skill at level 3 shows "Lv.3".
				level.SetText(string.Format("Lv.{0}", ps.GetLevel()));
			}

			if (enchanted_level != null)
			{
				enchanted_level.gameObject.SetActive(false);
			}
		}

		public void Setup(Guardian g)
		{
			// icon, type_frame, board and img_select are used here without null checks, so a
			// guardian slot needs all of them assigned.
			icon.gameObject.SetActive(true);
			type_frame.gameObject.SetActive(true);

			guardian = g;

			if (glass != null)
			{
				glass.gameObject.SetActive(true);
			}

			if (guardian != null)
			{
				// The board always takes the grade 1 texture, whatever the guardian's own grade
				// is.
				board.SetTexture(GameItem.GetGradeTexture_Board(1));

				icon.SetTexture(guardian.GetIconTexturePath());
				type_frame.SetTexture(Guardian.GetGuardianTypeFrame(g.GetGuardianType()));

				// A single repeated star is preferred when assigned; a grade of 4 repeats it four
				// times, otherwise the star array is built for the grade.
				if (icon_single_star != null)
				{
					icon_single_star.gameObject.SetActive(true);
					icon_single_star.SetRepeatCount(g.GetGrade());
				}
				else
				{
					icon_star.Setup(g.GetGrade());
				}
			}

			img_select.gameObject.SetActive(false);

			ShowGuardianLevel(true);

			if(cost != null)
			{
				cost.gameObject.SetActive(true);
				cost.SetText(string.Format("cost {0}", g.GetCost()));
			}

			if (enchanted_level != null)
			{
				// The enchant label appears only above zero, so an enchant level of 2 shows "+2"
				// and 0 hides it.
				if (g.EnchantedLevel > 0)
				{
					enchanted_level.gameObject.SetActive(true);
					enchanted_level.SetText(string.Format("+{0}", g.EnchantedLevel));
				}
				else
					enchanted_level.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// 버튼 Down 이벤트 처리.
		/// </summary>
		public void OnDown()
		{
			transform.localScale = or_scale * 0.95f;

			TelteLor.Audio.SoundEffectModule.PlayFromResources("audio_common/battle@skill_button_touch");
		}

		/// <summary>
		/// 버튼 Up 이벤트 처리.
		/// </summary>
		public void OnUp()
		{
			// The scale is restored before any early return, so a release always undoes the press
			// shrink.
			transform.localScale = or_scale;

			if (UI_SkillBox.instance.IsEnchantMode() == false)
				return;

			// 비어있는 슬라이딩 박스 스킬 슬롯은 동작시키지 않는다.
			if (pc_skill == null)
				return;

			TelteLor.TouchData touch_data = InputModule.SingleTouchUp();

			if (touch_data == null)
				return;

			Collider hit = InputModule.HitCollider(touch_data.pos);

			if (hit == null || hit != this.col)
				return;
		}

		public void OnSelected()
		{
			img_select.gameObject.SetActive(true);
		}

		/// <summary>
		/// Selection has no separate flag; it is exactly whether img_select is active.
		/// </summary>
		public bool IsSelected()
		{
			return img_select.gameObject.activeSelf;
		}

		public void OnDeselected()
		{
			img_select.gameObject.SetActive(false);
		}

		/// <summary>
		/// 컨트롤 초기화.
		/// </summary>
		public void Init()
		{
			// Clearing both references makes IsValidSlot false and GetSkillActive null, which the
			// skill box treats as an empty slot.
			pc_skill = null;
			guardian = null;

			icon.gameObject.SetActive(false);

			if (icon_star != null)
				icon_star.ClearList();

			if (icon_single_star != null)
				icon_single_star.gameObject.SetActive(false);

			img_select.gameObject.SetActive(false);

			if(type_frame != null)
				type_frame.gameObject.SetActive(false);

			if (level != null)
				level.gameObject.SetActive(false);

			if(cost != null)
			{
				cost.gameObject.SetActive(false);
			}

			if (btn_cancel != null)
			{
				btn_cancel.gameObject.SetActive(false);
			}

			// Invalidate follows the texture swap so the board redraws with the empty texture.
			board.SetTexture(tex_empty);
			board.Invalidate();

			if (level != null)
				level.gameObject.SetActive(false);

			if (enchanted_level != null)
				enchanted_level.gameObject.SetActive(false);
		}

		public bool IsValidSlot()
		{
			if (pc_skill != null || guardian != null)
				return true;
			else
				return false;
		}

		public void OnBtnCancel(ButtonControl b)
		{
			Init();
		}

		/// <summary>
		/// The level label shows only when b is true and a guardian is held; otherwise it is
		/// hidden, even when b is true.
		/// </summary>
		public void ShowGuardianLevel(bool b)
		{
			if (level != null)
			{
				if (b && guardian != null)
				{
					level.SetText(MultiLangTable.GetString("GUARDIAN_DESC_ICON_LEVEL", guardian.Level.ToString()));
					level.gameObject.SetActive(true);
				}
				else
				{
					level.gameObject.SetActive(false);
				}
			}
		}
	}
}
