/*
 * Spawns a pooled effect prefab, binds it to a character's head, body or named bones, and each
 * late frame turns it toward the main camera while copying the bound transform's position. Spawn
 * waits for the pool, then calls Setup to pick the targets and place the effect once. If
 * destroy_at_ani_end is set, Spawn also stores a destroy time from CalcAnimationLength, which
 * Update checks every frame. Positioning runs in LateUpdate, after animation has moved the bones,
 * so the effect follows that frame's pose.
 */
using UnityEngine;
using System.Collections;
using TelteLor.Scene;
using TelteLor.UI;

namespace GarriNex.Field
{
    public class FieldStatusEffect : MonoBehaviour
    {
        /// <summary>
        /// Chooses what Setup binds: Head and Body make the whole effect follow one transform,
        /// while Custom places each custom_attachs source on its own bone.
        /// </summary>
        public enum AttachType
        {
            Head,
            Body,

            Custom,
        }
        public AttachType attach_type = AttachType.Body;

        /// <summary>
        /// When true, Spawn sets destroy_time to the spawn time plus the longest animation or
        /// one-shot particle length.
        /// </summary>
        public bool destroy_at_ani_end;
        /// <summary>
        /// Absolute Time.time at which the object is destroyed; 0 means no timed destroy, which
        /// stays the case when destroy_at_ani_end is false.
        /// </summary>
        float destroy_time;

        /// <summary>
        /// Pairs a child transform (source) with a rig bone looked up by bone_name; target_tr is
        /// filled by Setup and stays null when the bone is not found.
        /// </summary>
        [System.Serializable]
        public class CustomAttach
        {
            public Transform source;
            public string bone_name;

            [HideInInspector]
            public Transform target_tr;
        }
        public CustomAttach[] custom_attachs;

        /// <summary>
        /// Set only by Setup, and LateUpdate does nothing while it is null; in Custom mode it holds
        /// the body only so that LateUpdate runs.
        /// </summary>
        Transform target_tr;

        Transform tr;

        void Awake()
        {
            tr = transform;
        }

        void Start()
        {

        }

        void Update()
        {
            if (Application.isPlaying)
            {
                // Example: spawned at Time.time 10 with a 2.5 s animation gives destroy_time 12.5,
                // so the object is destroyed on the first frame at or after 12.5.
                if (destroy_time != 0 && Time.time >= destroy_time)
                {
                    Destroy(gameObject);
                }
            }
        }

        void LateUpdate()
        {
            if (target_tr == null)
                return;

            UpdatePos();
        }

        void UpdatePos()
        {
            switch (attach_type)
            {
                case AttachType.Custom:
                    {
                        foreach (CustomAttach ca in custom_attachs)
                        {
                            // Bones that Setup could not find are skipped; their sources were
                            // deactivated there.
                            if (ca.target_tr == null)
                                continue;

                            // LookRotation of the negated camera forward makes the source's
                            // forward axis point back toward the camera, so it stays facing the
                            // viewer.
                            ca.source.rotation = Quaternion.LookRotation(-Camera.main.transform.forward);

                            ca.source.position = ca.target_tr.position;
                        }
                    }
                    break;
                default:
                    {
                        // In Head and Body modes the whole effect root is turned and moved as one
                        // piece.
                        tr.rotation = Quaternion.LookRotation(-Camera.main.transform.forward);

                        tr.position = target_tr.position;
                    }
                    break;
            }
        }

        /// <summary>
        /// Returns the longest play time in seconds over child Animation clips (plus any DelayStart
        /// delay) and non-looping particle systems, inactive children included, or 0 if there are
        /// none. Example: a 1.2 s clip with a 0.5 s delay and a particle system with duration 1.5
        /// and start delay 0.3 give max(1.7, 1.8) = 1.8.
        /// </summary>
        public static float CalcAnimationLength(Transform tr_root)
        {
            float max_ani_length_sec = 0.0f;

            Animation[] anis = tr_root.GetComponentsInChildren<Animation>(true);
            foreach (Animation ani in anis)
            {
                if (ani.clip == null)
                    continue;
                float len = ani.clip.length;

                DelayStart delay_start = ani.GetComponent<DelayStart>();

                if (delay_start != null)
                {
                    len += delay_start.delay_time;
                }


                if (len > max_ani_length_sec)
                    max_ani_length_sec = len;
            }

            ParticleSystem[] pss = tr_root.GetComponentsInChildren<ParticleSystem>(true);
            foreach (ParticleSystem ps in pss)
            {
                // A looping system has no end, so it cannot set the length.
                if (ps.loop)
                    continue;

                if ((ps.duration + ps.startDelay) > max_ani_length_sec)
                    max_ani_length_sec = ps.duration + ps.startDelay;
            }

            return max_ani_length_sec;
        }

        /// <summary>
        /// Must run before UpdatePos is first used because it sets the targets; Custom mode looks
        /// up bones through a RigManager on body.
        /// </summary>
        void Setup(Transform body, Transform head)
        {
            switch (attach_type)
            {
                case AttachType.Head:
                    {
                        target_tr = head;
                        break;
                    }
                case AttachType.Body:
                    {
                        target_tr = body;
                        break;
                    }
                case AttachType.Custom:
                    {
                        RigManager rm = body.GetComponent<RigManager>();

                        foreach (CustomAttach ca in custom_attachs)
                        {
                            ca.target_tr = rm.FindChild(ca.bone_name);
                            // Sources whose bone is missing are hidden rather than left at their
                            // prefab positions.
                            ca.source.gameObject.SetActive(ca.target_tr != null);
                        }

                        target_tr = body;
                        break;
                    }
            }

            // Set again so UpdatePos below has a transform whether or not Awake has run yet.
            tr = transform;
            UpdatePos();
        }

        /// <summary>
        /// Coroutine; the caller yields on it and then reads ar.obj_result, which stays unset when
        /// the pool returns nothing.
        /// </summary>
        public static IEnumerator Spawn(string path, Transform body, Transform head, AssetLoadResult ar)
        {
            Pool.SpawnResult sr = new Pool.SpawnResult();

            yield return Pool.Spawn(path, AssetType.etc, sr);

            // fail
            if (sr.tr_result == null)
                yield break;

            FieldStatusEffect script = sr.tr_result.GetComponent<FieldStatusEffect>();

            script.Setup(body, head);

            if (script.destroy_at_ani_end == true)
            {
                // The delay is measured from spawn time, so the object is destroyed once its
                // longest animation or particle run ends.
                script.destroy_time = Time.time + CalcAnimationLength(script.transform);
            }

            ar.obj_result = script;
        }
    }
}
