/*
 * Shows one skill slot in a training row. Setup takes a skill and works out its lock state by
 * comparing the character's used skill points with the skill's learnable_picked_point, then sets
 * the icon shader, frame texture, level text and colour, and the registered marker. Update watches
 * the skill's revision and, when it changes, re-runs Setup through RefreshData. SetEnableSlot sets
 * a flag that makes Setup skip its lock block until the slot is re-enabled. OnDown and OnUp give
 * press feedback by scaling against the scale captured in Awake.
 */
using UnityEngine;

using TelteLor;
using TelteLor.Scene;
using TelteLor.UI;
using GarriNex.SandBox;

namespace GarriNex
{
	namespace MainUI
	{
		/// <summary>
		/// One skill icon in a training row; shows lock, level and registered state.
		/// </summary>
		public class UI_Training_Skill_Item : MonoBehaviour
		{
			public UI_Training_Skill_Row owner;
			public Collider col;

			public MeshSprite board;
			public MeshSprite glass;
			public MeshSprite icon;
			public MeshSprite select;
			public MeshSprite registered;
			public Texture frame_skill;
			public Texture frame_lock;
			public TextLabel skill_level;

			public Transform effect_target;
			/// <summary>
			/// Captured once in Awake, so a press always scales from the prefab's own scale rather
			/// than from an already shrunken one.
			/// </summary>
			Vector3 or_scale;
			bool locked;

			SkillActive pc_skill;
			/// <summary>
			/// Starts at 0 and changes only in Update, so a skill is redrawn there only after its
			/// revision differs from the last value seen.
			/// </summary>
			int revision_id;

			bool registered_check = false;

			public SkillActive GetSkillActive()
			{
				return pc_skill;
			}

			void Awake()
			{
				or_scale = transform.localScale;
			}

			void Start()
			{
			}

			void Update()
			{
				// Redraws only when the skill's revision changes.
				if (pc_skill != null && revision_id != pc_skill.revision)
				{
					revision_id = pc_skill.revision;
					RefreshData();
				}
			}

			public bool IsLocked()
			{
				return locked;
			}

			/// <summary>
			/// A null skill leaves the level text and icon texture untouched and, unless the slot
			/// is disabled, shows the slot as locked.
			/// </summary>
			public void Setup(SkillActive ps)
			{
				var cur_character = MainControl.instance.GetCharModel().char_data;
				icon.gameObject.SetActive(true);
				pc_skill = ps;

				if(skill_level != null && ps != null)
				{
					skill_level.SetText(ps.GetLevel().ToString());

					// Max level is checked first, so a maxed skill keeps its colour even when
					// spare passive points exist.
					if(ps.IsMaxLevel()) {
						skill_level.SetColor(new Color(0.8235f, 0.5568f, 0.0980f));
					}
					else if (cur_character.PassiveSkillPoint > 0) {
						skill_level.SetColor(new Color(0.3215f, 0.9960f, 0.0392f));
					} else {
						skill_level.SetColor(Color.white);
					}

				}

				// While the slot is disabled through SetEnableSlot(false), the lock state and
				// textures are left as they are.
				if (!registered_check) {
					if( ps == null) {
						locked = true;
					} else {
						// Same unlock rule as the description panel: used skill points must reach
						// the skill's learnable_picked_point.
						if (cur_character.GetSkillActive ().GetUsedSkillPoint () >= RefSkillActive.GetInstance ().FindSkill(ps.GetSkillID ()).learnable_picked_point) {
							locked = false;
						} else {
							locked = true;
						}
					}
					
					if (locked) {
						icon.SetShader(Shader.Find("DSCommon/UI/Grayscale"));
						board.SetTexture(frame_lock);
						glass.gameObject.SetActive(false);
						if (skill_level != null) {
							skill_level.gameObject.SetActive(false);
						}
					} else {
						icon.SetShader(Shader.Find("DSCommon/UI/Basic"));
						board.SetTexture(frame_skill);
						glass.gameObject.SetActive(true);
						if (skill_level != null) {
							skill_level.gameObject.SetActive(true);
						}
					}
				}

				if (pc_skill != null)
				{
					icon.SetTexture(pc_skill.GetIconTexturePath(), AssetType.etc);
				}
				// Every Setup hides the selection highlight, so a revision-driven refresh clears
				// it until OnSelected runs again.
				select.gameObject.SetActive(false);
				// While the skill box is inactive, the registered marker keeps whatever state it
				// last had.
				if (UI_SkillBox.instance.gameObject.activeSelf) {
					if (ps != null) {
						// Default skills always show as registered.
						if(cur_character.GetSkillSelected().IsSelectedSkillId(ps.GetSkillID()) || ps.IsDefaultSkill()) {
							registered.gameObject.SetActive(true);
						}else {
							registered.gameObject.SetActive(false);
						}
					}else {
						registered.gameObject.SetActive(false);
					}
				}
			}

			/// <summary>
			/// Disabling greys the slot and freezes its lock visuals until it is re-enabled.
			/// </summary>
			public void SetEnableSlot(bool b)
			{
				if (b) {
					icon.SetShader(Shader.Find("DSCommon/UI/Basic"));
					glass.gameObject.SetActive(true);
					registered_check = false;
				} else {
					icon.SetShader(Shader.Find("DSCommon/UI/Grayscale"));
					glass.gameObject.SetActive(false);
					registered_check = true;
				}
			}

			public void RefreshData()
			{
				// Re-runs Setup with the current skill, then updates the skill box's point display
				// only while that box is active.
				Setup(pc_skill);

				if (UI_SkillBox.instance.gameObject.activeSelf) {
					UI_SkillBox.instance.RefreshSkillPoints();
				}
			}

			public void OnDown()
			{
				// Locked slots give no press feedback.
				if (IsLocked())
					return;

				// For example, a scale of 1 becomes 0.95 while pressed, and OnUp restores it.
				transform.localScale = or_scale*0.95f;
				TelteLor.Audio.SoundEffectModule.PlayFromResources("audio_common/battle@skill_button_touch", 0f);
			}

			public void OnUp()
			{
				transform.localScale = or_scale;

				if (!UI_SkillBox.instance.IsEnchantMode())
					return ;

				if (pc_skill == null)
					return ;

				var touch = InputModule.SingleTouchUp();
				if (touch == null)
					return ;

				var c = InputModule.HitCollider(touch.pos);
				if (c == null || c != col)
					return ;
			}

			public void OnSelected()
			{
				select.gameObject.SetActive(true);
				// Only unlocked skills are marked as confirmed when selected.
				if (! locked) {
					// The confirmed flag is only set here, never cleared by this class.
					pc_skill.confirmed_skill = true;
				}
			}

			public void OnDeselected()
			{
				select.gameObject.SetActive(false);
			}

			public void Init()
			{
				// Only the skill and icon are reset; locked, the registered marker and revision_id
				// keep their values, and Update does nothing while pc_skill is null.
				pc_skill = null;

				icon.gameObject.SetActive(false);
			}
		}
	}
}
