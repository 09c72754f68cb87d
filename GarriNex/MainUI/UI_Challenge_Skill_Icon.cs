/*
 * Drives a skill slot button in one of three states. Setup shows an owned skill in colour.
 * SetupNext shows a grayscale preview of the skill unlocked at a later grade, but only while the
 * slot holds no skill. MakeEmpty shows the empty texture and clears all three skill fields.
 * type_icon is optional, and a Guardian-owned skill gets its guardian type frame on it.
 */
using UnityEngine;

using TelteLor.UI;
using GarriNex.SandBox;
using TelteLor.Scene;

namespace GarriNex.MainUI
{
    public class UI_Challenge_Skill_Icon : ButtonControl
    {
        public MeshSprite icon;
        public MeshSprite type_icon;
        public MeshSprite selected;
        public Texture empty_tex;

        /// <summary>
        /// Set only from code through Setup, SetupNext and MakeEmpty. They are hidden from the
        /// editor, so inspector values have no meaning.
        /// </summary>
        [HideInInspector]
        public SkillActive skill_data;
        [HideInInspector]
        public SkillActive next_skill_data;
        [HideInInspector]
        public int next_open_grade;

        /// <summary>
        /// With a skill whose owner is not a Guardian, type_icon's visibility is left as it was.
        /// The icon is hidden only when skill_data is null.
        /// </summary>
        void SetupTypeICon()
        {
            if (skill_data != null)
            {
                Guardian guardian = skill_data.GetSkillOwner() as Guardian;

                if (guardian != null)
                {
                    type_icon.SetTexture(Guardian.GetGuardianTypeFrame(guardian.GetGuardianType()), AssetType.etc);
                    type_icon.gameObject.SetActive(true);
                }
            }
            else
            {
                type_icon.gameObject.SetActive(false);
            }
        }

        public void Setup(SkillActive s)
        {
            skill_data = s;
            next_skill_data = null;
            next_open_grade = 0;

            selected.gameObject.SetActive(false);
            icon.Invalidate();
            // Shader.Find looks the shader up by name at runtime. The shader has to be included in
            // the build for this to resolve.
            icon.SetShader(Shader.Find("DSCommon/UI/Basic"));
            icon.SetTexture(s.GetIconTexturePath(), AssetType.etc);

            if (type_icon != null)
            {
                SetupTypeICon();
            }
        }

        public void SetupNext(SkillActive next_sa, int open_grade)
        {
            next_skill_data = next_sa;
            next_open_grade = open_grade;

            // If a skill is already set, only the next-skill fields are stored and the icon keeps
            // showing the current skill.
            if (skill_data == null)
            {
                selected.gameObject.SetActive(false);

                icon.Invalidate();
                icon.SetTexture(next_skill_data.GetIconTexturePath(), AssetType.etc);
                icon.SetShader(Shader.Find("DSCommon/UI/Grayscale"));

                // skill_data is null on this path, so this call always hides the type icon.
                if (type_icon != null)
                {
                    SetupTypeICon();
                }
            }
        }

        /// <summary>
        /// Clearing skill_data lets a later SetupNext show its grayscale preview.
        /// </summary>
        public void MakeEmpty()
        {
            icon.SetTexture(empty_tex);
            selected.gameObject.SetActive(false);

            if (type_icon != null)
            {
                type_icon.gameObject.SetActive(false);
            }

            skill_data = null;
            next_skill_data = null;
            next_open_grade = 0;
        }

        public void SetSelect(bool b)
        {
            selected.gameObject.SetActive(b);
        }
    }
}
