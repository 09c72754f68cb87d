/*
 * Holds character-creation data plus a small animation loop for the created model. CharCreateInfo
 * loads a class model, attaches it at the square section's character position and keeps its
 * CreateCharModel. That component loops stand01 for two to three seconds, plays stand02 once
 * through a queued cross-fade, then returns to stand.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using TelteLor.UI;
using TelteLor.Scene;

using TelteLor.MiniJSON;


namespace GarriNex.MainUI
{
    public class CreateCharModel : MonoBehaviour
    {
        AniModule ds_ani;

        Animation ani;

        /// <summary>
        /// Stand repeats stand01 until its random timer expires; Idle waits until the queued
        /// stand02 time has passed.
        /// </summary>
        enum Step
        {
            Stand = 0,
            Idle        
        }
        Step step;

        float step_end_time;

        void Start()
        {
            ds_ani = GetComponent<AniModule>();

            ani = animation;

            Start_Stand();
        }

        void Update()
        {
            switch (step)
            {
                case Step.Stand: Process_Stand(); break;
                case Step.Idle: Process_Idle(); break;
            }
        }

        void Start_Stand()
        {
            step = Step.Stand;
            step_end_time = Time.time + Random.Range(2f, 3f);
        }

        void Process_Stand()
        {
            if (Time.time >= step_end_time)
            {
                Start_Idle();
                return;
            }

            ani.CrossFade("stand01");
        }

        void Start_Idle()
        {
            // Models without a stand02 clip never leave Stand; they just restart its random timer.
            if (ani["stand02"] == null)
            {
                Start_Stand();
                return;
            }
            
            step = Step.Idle;

            // The end time is the current time plus the value CrossFadeQueued returns.
            step_end_time = Time.time + ds_ani.CrossFadeQueued("stand02", 0.05f);
        }

        void Process_Idle()
        {
            if (Time.time >= step_end_time)
            {
                Start_Stand();
            }
        }
    }

    [System.Serializable]
    public class CharCreateInfo 
    {
        public int type_index;

        public string char_name;

        public string desc;

        public Texture class_image;

        public string model_path;

        public CreateCharModel model;

        /// <summary>
        /// Coroutine. On a failed load it returns early and leaves model unchanged.
        /// </summary>
        public IEnumerator CreateModel()
        {
            AssetLoadResult ar = new AssetLoadResult();
            // The asset type is derived from type_index.
            yield return AssetManager.Load_n_Clone(model_path,
                                                    AssetManager.CharClassToAssetType(type_index), ar);
            if (ar.obj_result == null)
                yield break;

            GameObject new_o = ar.obj_result as GameObject;

            Transform s_pos = BgManager.instance.GetCharPosition(SectionPos.Square);
            ChildAttachData.AttachToParent(s_pos, new_o.transform);

            model = new_o.GetComponent<CreateCharModel>();
        }
    }
}
