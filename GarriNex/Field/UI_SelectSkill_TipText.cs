/*
 * TextLabel that treats text between paired '&' characters as a hidden marker for a skill icon.
 * MakeLetters makes those letters, both '&' included, invisible. UpdateMesh averages the corner
 * positions of each marker's inner letters into icon_poses, which OnDrawGizmosSelected draws as
 * small spheres. In play mode UpdateMesh also despawns every child transform to the pool first.
 * Both methods walk the letters with the same open-and-close toggle, so they agree on which
 * letters form a marker.
 */
using UnityEngine;
using System.Collections.Generic;
using GarriNex.SandBox;
using TelteLor.UI;
using TelteLor.Scene;

namespace GarriNex.Field
{
    public class UI_SelectSkill_TipText : TextLabel
    {
        /// <summary>
        /// Local-space centers of the markers, one for each closed '&amp;' pair with at least one
        /// letter inside.
        /// </summary>
        Vector3[] icon_poses;

        public override void Awake()
        {
            base.Awake();
        }

        public override void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.blue;

            if (icon_poses != null)
            {
                foreach (Vector3 v in icon_poses)
                {
                    // Converted from local to world space for drawing.
                    Gizmos.DrawSphere(transform.TransformPoint (v), 0.01f);
                }
            }
        }

        public void RemoveAllIcons()
        {
            Transform root = transform;

            // Includes inactive children; the result also contains the root itself, which is
            // skipped.
            Transform[] children = GetComponentsInChildren<Transform>(true);

            foreach (Transform child in children)
            {
                if (child == root)
                    continue;

                Pool.Despawn(child);
            }
        }

        public override void MakeLetters()
        {
            base.MakeLetters();


            // Only in play mode; in the editor the marker text stays visible.
            if (Application.isPlaying == true)
            {
                bool is_inside_skill_icon = false;
                foreach (LetterMesh lm in letters)
                {
                    // The first '&' hides itself and sets is_inside_skill_icon, so the branches
                    // below hide the text after it up to and including the closing '&'.
                    if (is_inside_skill_icon == false && lm.char_value == 38)
                    {
                        is_inside_skill_icon = true;
                        lm.color = _invisibleColor;
                        lm.color_outline = _invisibleColor;
                        continue;
                    }
                    if (is_inside_skill_icon == true && lm.char_value == 38)
                    {
                        // 38 : "&"
                        is_inside_skill_icon = false;
                        lm.color = _invisibleColor;
                        lm.color_outline = _invisibleColor;
                        continue;
                    }
                    else if (is_inside_skill_icon == true)
                    {
                        lm.color = _invisibleColor;
                        lm.color_outline = _invisibleColor;
                        continue;
                    }
                }
            }
            
        }

        /// <summary>
        /// A marker left open at the end of the text yields no position.
        /// </summary>
        public override void UpdateMesh()
        {
            base.UpdateMesh();

            if (Application.isPlaying == true)
            {
                RemoveAllIcons();
            }

            try
            {


                // buffer holds the letters of the marker being read, and str_buffer collects the
                // same letters as text.
                List<LetterMesh> buffer = new List<LetterMesh>();

                string str_buffer = string.Empty;
                bool is_appended = false;

                List<Vector3> poses = new List<Vector3>();


                foreach (LetterMesh lm in letters)
                {
                    if (is_appended == false && lm.char_value == 38)
                    {//38 : "&"

                        is_appended = true;
                        buffer.Clear();
                        str_buffer = string.Empty;
                        continue;
                    }
                    if (is_appended == true && lm.char_value == 38)
                    {

                        is_appended = false;

                        // Averages pos1 and pos2 of every inner letter; e.g. a single letter with
                        // pos1 (0,0) and pos2 (2,1) gives (1,0.5).
                        Vector2 v_sum = Vector2.zero;
                        float count = 0;

                        foreach (LetterMesh lm_b in buffer)
                        {
                            v_sum += lm_b.pos1;
                            v_sum += lm_b.pos2;

                            count += 2;
                        }

                        // An empty pair "&&" adds no position, so icon_poses can have fewer
                        // entries than there are pairs.
                        if (count > 0)
                        {
                            v_sum = v_sum / count;

                            if (Application.isPlaying == true)
                            {
                                poses.Add(new Vector3(v_sum.x, v_sum.y, 0));
                            }
                            else
                            {
                                poses.Add(new Vector3(v_sum.x, v_sum.y, 0));
                            }
                        }




                        continue;
                    }
                    else if (is_appended == true)
                    {
                        str_buffer += new string((char)lm.char_value, 1);
                        buffer.Add(lm);
                        continue;
                    }
                }

                // Replaced on every mesh update.
                icon_poses = poses.ToArray();
            }
            catch
            {

            }
        }
    }
}
