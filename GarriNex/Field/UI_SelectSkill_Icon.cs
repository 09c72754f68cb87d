/*
 * One skill slot in the skill selection UI: it shows the skill icon, the remaining cooldown turns
 * and a selection highlight, and it plays start, keep and ready effects. Each Setup variant binds
 * a SkillActive (and optionally a Guardian), clears select_order and sets revision_id to -1 so
 * that the next Update redraws the cooldown. Update compares the skill's revision every frame,
 * redraws only when it has changed, and uses last_cool_time to detect a cooldown that has just
 * reached zero. OnDown and OnUp scale the pivot relative to the scale captured in Awake, and
 * SetUse creates or removes the looping effect.
 */
using UnityEngine;
using TelteLor.UI;
using TelteLor.Scene;
using GarriNex.SandBox;
using GarriNex.Effect;
using QueueTag = ModifyRenderQueue.QueueTag;

namespace GarriNex.Field
{
    public class UI_SelectSkill_Icon : MonoBehaviour
    {
        public Collider col;
        public Transform scale_pivot;
        public MeshSprite icon;
        public MeshSprite select;
        public float width;
        public GameObject effect_start;
        public GameObject effect_keep;
        public GameObject effect_ready;
        public TextLabel cool_turn;
        public MeshSprite cool_image;
        public bool is_friend = false;

		public MeshSpriteArray star;

        public Texture[] pc_class_texs;

        [HideInInspector]
        public SkillActive pc_skill;
        [HideInInspector]
        public Guardian guardian;
        [HideInInspector]
        public int select_order;
        [HideInInspector]
        public bool hide;
        [HideInInspector]
        public UI_SelectSkill owner;
        [HideInInspector]
        public int slot_index;

        public void Awake()
        {
            tr = transform;
            // Captured once so that OnDown and OnUp scale from the prefab scale instead of
            // compounding.
            or_scale = scale_pivot.localScale;
        }

        Transform tr;

        GameObject effect_keep_instance;

        Vector3 or_scale;
        int revision_id;

        public Vector3 GetCurPos()
        {
            // Can be called before Awake has cached tr.
            if (tr == null)
                tr = transform;
            return tr.localPosition;
        }

        public void Setup_FriendPC(PlayerCharacter pc)
        {
            // Class numbers start at 1, so class 1 uses pc_class_texs[0].
            icon.SetTexture(pc_class_texs[pc.Class - 1]);
            select.gameObject.SetActive(false);

            cool_turn.gameObject.SetActive(false);
        }

        public void Setup_FriendGuardian(SandBox.Guardian g)
        {
            icon.SetTexture(g.GetIconTexturePath());
            select.gameObject.SetActive(false);

            cool_turn.gameObject.SetActive(false);
            star.Setup( g.GetGrade() );
        }

        public void ChangeSkill(GarriNex.SandBox.SkillActive ps)
        {
            pc_skill = ps;
            // -1 makes the next Update redraw; with a null skill Update returns early, so the
            // cooldown image is turned on here instead.
            revision_id = -1;

            if (pc_skill == null)
            {
                cool_image.gameObject.SetActive(true);
            }
        }

        public void Setup(GarriNex.SandBox.SkillActive ps)
        {
            pc_skill = ps;

            if (pc_skill == null)
            {
                icon.gameObject.SetActive(false);
                // -1 counts as no previous cooldown, so Update will not play the ready effect for
                // this slot.
                last_cool_time = -1;
            }
            else
            {
                icon.gameObject.SetActive(true);
                icon.SetTexture(pc_skill.GetIconTexturePath());
                // Seeded with the current cooldown so that a skill already at zero does not play
                // the ready effect on its first redraw.
                last_cool_time = pc_skill.GetRemainCoolTime();
            }

            // -1 marks the slot as unselected until Select assigns an order.
            select_order = -1;

            select.gameObject.SetActive(false);
            revision_id = -1;
            
            cool_turn.gameObject.SetActive(false);

            Show();
		}


		/// <summary>
		/// Same as the single-argument Setup but leaves the icon texture unchanged.
		/// </summary>
		public void SetupForCinema(GarriNex.SandBox.SkillActive ps)
		{
			pc_skill = ps;

			if (pc_skill == null)
			{
				icon.gameObject.SetActive(false);
				last_cool_time = -1;
			}
			else
			{
				icon.gameObject.SetActive(true);

				last_cool_time = pc_skill.GetRemainCoolTime();
			}

			select_order = -1;

			select.gameObject.SetActive(false);
			revision_id = -1;
			
			cool_turn.gameObject.SetActive(false);

			Show();
		}






        /// <summary>
        /// Unlike the single-argument Setup, ps is not checked for null here and last_cool_time is
        /// not reset.
        /// </summary>
        public void Setup(GarriNex.SandBox.Guardian g, GarriNex.SandBox.SkillActive ps)
        {
            guardian = g;
            pc_skill = ps;

            icon.gameObject.SetActive(true);
            icon.SetTexture(pc_skill.GetIconTexturePath());

            select_order = -1;

            select.gameObject.SetActive(false);
            revision_id = -1;
            
            cool_turn.gameObject.SetActive(false);


            Show();
		}

		public void SetupForCinema(GarriNex.SandBox.Guardian g, GarriNex.SandBox.SkillActive ps)
		{
			guardian = g;
			pc_skill = ps;

			icon.gameObject.SetActive(true);

			select_order = -1;

			select.gameObject.SetActive(false);
			revision_id = -1;
			
			cool_turn.gameObject.SetActive(false);


			Show();
		}

		public void Show()
        {
            gameObject.SetActive(true);
            hide = false;
        }

        public void OnDown()
        {
            // Enlarged by 10% while pressed, e.g. a scale of (1,1,1) becomes (1.1,1.1,1.1).
            scale_pivot.localScale = or_scale * 1.1f;
            select.gameObject.SetActive(true);
        }

        public void OnUp()
        {
            scale_pivot.localScale = or_scale;
            select.gameObject.SetActive(false);
        }

        public void Update()
        {
            if (pc_skill == null)
                return;

            if (revision_id != pc_skill.revision)
            {
                revision_id = pc_skill.revision;

                if (pc_skill.GetRemainCoolTime() > 0)
                {
                    // Friend slots leave cool_image unchanged and update only the turn count.
                    if (!is_friend)
                        cool_image.gameObject.SetActive(true);
                    cool_turn.gameObject.SetActive(true);
                    cool_turn.SetText(pc_skill.GetRemainCoolTime()+"");
                    
                }
                else
                {
                    // Plays the ready effect once, when the cooldown drops to zero from a positive
                    // value: last_cool_time 1 and a current 0 trigger it, while a last value of 0
                    // or -1 does not.
                    if (last_cool_time > 0 && pc_skill.GetRemainCoolTime() != last_cool_time)
                    {
                        Effect_BasicParam.Spawn(effect_ready, icon.transform, transform);
                    }

                    if (!is_friend)
                        cool_image.gameObject.SetActive(false);
                    cool_turn.gameObject.SetActive(false);
                }

                // Kept for the comparison on the next revision change.
                last_cool_time = pc_skill.GetRemainCoolTime();
            }
        }

        public void SpawnPassiveAffectedEffect()
        {
            Effect_BasicParam.Spawn(effect_ready, icon.transform, transform);
        }

        public int GetRemainCoolTime()
        {
            return pc_skill.GetRemainCoolTime();
        }

        public int GetCoolTimeTurn()
        {
            return pc_skill.GetCoolTimeTurn();
        }

        int last_cool_time;

        public void Hide()
        {
            hide = true;
            gameObject.SetActive(false);
        }

        public void Select(int order)
        {
            select_order = order;
        }

        /// <summary>
        /// bBegin false destroys the keep effect if one exists; bBegin true spawns the start and
        /// keep effects unless NoEffect is true, and a second begin replaces the stored keep
        /// instance.
        /// </summary>
        public void SetUse(bool bBegin, bool NoEffect)
        {
            if (bBegin == false)
            {
                if (effect_keep_instance != null)
                    Destroy(effect_keep_instance.gameObject);
            }
            else
            {
                if (NoEffect == false)
                {
                    Effect_BasicParam effect_begin = Effect_BasicParam.Spawn(effect_start, icon.transform, transform);
                    MaterialModifier.RecreateMaterial_RenderQueue(effect_begin.transform, QueueTag.Field, 40);

                    effect_keep_instance = Effect_BasicParam.Spawn(effect_keep, icon.transform, transform).gameObject;
                    MaterialModifier.RecreateMaterial_RenderQueue(effect_keep_instance.transform, QueueTag.Field, 40);

                    // Turns the keep effect -90 degrees around Y relative to its parent.
                    effect_keep_instance.transform.localRotation = Quaternion.Euler(0, -90.0f, 0);
                }
            }
        }

        /// <summary>
        /// Example: width 0.4 at a local x scale of 1.5 gives 0.6.
        /// </summary>
        public float GetLocalWidth()
        {
            return transform.localScale.x * width;
        }
    }
}
