/*
 * One of the carousel's three boss boards. Setup stores a challenge record, labels the board with
 * its id, and starts an asynchronous load of the boss model under model_pos. The board is either
 * snapped to the centre, previous or next slot, or slid by Update after Start_Slide, which can
 * also hide it on arrival. ClearModel destroys the current model so the board can be reused for
 * another boss.
 */
using UnityEngine;
using System.Collections;

using TelteLor.UI;
using TelteLor.Scene;

namespace GarriNex.MainUI {

    public class UI_NewChallenge_BossBoard : AlphaFader{

        /// <summary>
        /// Half-width used for the carousel's swipe spacing; the editor gizmo draws lines at plus
        /// and minus this value.
        /// </summary>
        public float width;

        public TextLabel txt_name;

        public TextLabel boss_name;

        public TextLabel text_remain;
        public TextLabel text_challenge;
        public TextLabel remain_time;
        

        public UI_LoadingIndicator ui_loading;
        public Transform model_pos;
        /// <summary>
        /// The currently shown clone, owned by this board and destroyed by ClearModel.
        /// </summary>
        GameObject world_boss_model;

        GarriNex.SandBox.RefNewChallengeMode.RefNewChallengeMode_Record ref_challenge_boss = null;

        /// <summary>
        /// tr is assigned only in Start_Slide, so Update moves the board only after a slide has
        /// begun. The Snap methods set target and current equal, which leaves Update idle.
        /// </summary>
        Transform tr;
        Vector3 cur_pos;
        Vector3 target_pos;
        float speed;

        bool hide_at_end = false;

        void OnFadeEnd(bool is_fade_out)
        {
            if (is_fade_out)
                gameObject.SetActive(false);
        }

        void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.blue;

            Transform tr = transform;
            Gizmos.color = Color.yellow;
            Gizmos.DrawLine(tr.TransformPoint(new Vector3(-width, -10, 0)), tr.TransformPoint(new Vector3(-width, 10, 0)));
            Gizmos.DrawLine(tr.TransformPoint(new Vector3(width, -10, 0)), tr.TransformPoint(new Vector3(width, 10, 0)));
        }

        /// <summary>
        /// rcr must be non-null, because its ref_id is read at once; Refresh then reloads the model
        /// for it.
        /// </summary>
        public void Setup(GarriNex.SandBox.RefNewChallengeMode.RefNewChallengeMode_Record rcr)
        {
            ref_challenge_boss = rcr;
            
            txt_name.SetText(rcr.ref_id.ToString());

            Refresh();
        }

        /// <summary>
        /// Places the board at cp and sets it moving toward tp at speed s; when he is true, the
        /// board deactivates on arrival.
        /// </summary>
        public void Start_Slide(Vector3 cp, Vector3 tp, float s, bool he)
        {
            cur_pos = cp;
            target_pos = tp;
            tr = transform;

            speed = s;

            hide_at_end = he;

            tr.localPosition = cur_pos;
        }

        public void SnapToInit()
        {
            transform.localPosition = Vector3.zero;
            cur_pos = target_pos = Vector3.zero;
            hide_at_end = false;
        }

        /// <summary>
        /// Puts the board one spacing to the left with no slide pending and clears any pending
        /// hide.
        /// </summary>
        public void SnapToPrev(float width)
        {
            cur_pos = target_pos = new Vector3(-width, 0, 0);
            transform.localPosition = cur_pos;
            hide_at_end = false;
        }

        /// <summary>
        /// Same as SnapToPrev, but one spacing to the right.
        /// </summary>
        public void SnapToNext(float width)
        {
            cur_pos = target_pos = new Vector3(width, 0, 0);
            transform.localPosition = cur_pos;
            hide_at_end = false;
        }

        public override void Update()
        {
            base.Update();

            if (target_pos != cur_pos)
            {
                // Eases toward the target: each step is distance times speed per second, with a
                // minimum of 0.01. For example, a distance of 2 at speed 5 and 0.02 s per frame
                // gives a step of 0.2.
                float v = (target_pos - cur_pos).magnitude * speed * Time.deltaTime;
                if (v < 0.01f)
                    v = 0.01f;

                cur_pos = Vector3.MoveTowards(cur_pos, target_pos, v);
                tr.localPosition = cur_pos;

                if (cur_pos == target_pos && hide_at_end == true)
                {
                    gameObject.SetActive(false);
                }
            }
        }
        
        public GarriNex.SandBox.RefNewChallengeMode.RefNewChallengeMode_Record GetBossData()
        {
            return ref_challenge_boss;
        }

        public void ClearModel()
        {
            if (world_boss_model != null)
            {
                Destroy(world_boss_model);
                world_boss_model = null;
            }

            // Resets the anchor scale so the next load applies boss_scale starting from 1.
            model_pos.transform.localScale = new Vector3(1f, 1f, 1f);
        }
        
        public void Refresh()
        {
            StartCoroutine(_LoadMonsterModel(ref_challenge_boss.res_obj));
        }
        
        IEnumerator _LoadMonsterModel(string str_path)
        {
            ui_loading.gameObject.SetActive(true);

            ClearModel();

            // Asset paths are matched in lower case.
            str_path = str_path.ToLower();
            
            AssetLoadResult ar = new AssetLoadResult();
            yield return AssetManager.Load_n_Clone(str_path,
                                                   AssetType.monster, ar);
            // On a failed load the board is left with no model.
            if (ar.obj_result == null)
            {
                yield break;
            }

            // A load started later may have set a model while this one waited.
            ClearModel();
            world_boss_model = ar.obj_result as GameObject;
            world_boss_model.transform.parent = model_pos;
            world_boss_model.transform.localPosition = Vector3.zero;
            // The model is turned 30 degrees around y relative to its anchor.
            world_boss_model.transform.localRotation = Quaternion.Euler(0.0f, 30.0f, 0.0f);
            
            // Reading the panel singleton creates that panel if it does not exist yet.
            float new_scale = UI_NewChallenge.instance.boss_scale;
            
            model_pos.transform.localScale = new Vector3(new_scale, new_scale, new_scale);

            transform.localRotation = Quaternion.identity;

            ui_loading.gameObject.SetActive(false);
        }
    }
}
