/*
 * Pre-match PvP screen that shows the player's and the opponent's character models, each with a
 * leader guardian. Show raises the input layer, fades in and waits fade_duration. It then builds
 * the player's side and then the opponent's side, one after the other, before turning on the light
 * a second later. _RefreshCharModel does the building for both sides. It destroys the side's
 * previous models, places new ones under the position anchors scaled by char_scale, and adds a
 * ModifyRenderQueue component. InitSingleton must run first. Hide lowers the input layer again.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using TelteLor.Scene;
using TelteLor.UI;

using GarriNex.SandBox;

using GarriNex.Popup;
using TelteLor;

namespace GarriNex.MainUI
{
    public class UI_PvP_Ready : PopupPanel
    {
        public static UI_PvP_Ready instance = null;

        // show anim
        public MeshSprite back_image;
        public Light char_light;

        public ButtonControl btn_back;
        public ButtonControl btn_begin;

        public Transform char_pos;
        public Transform oppo_pos;
        public Transform my_leader_pos;
        public Transform oppo_leader_pos;
        public TextLabel txt_my_pc_name;
        public TextLabel txt_opponent_name;

        /// <summary>
        /// Models currently shown, kept so the next refresh can destroy them before placing new
        /// ones.
        /// </summary>
        private CharModel my_pc_model = null;
        private CharModel opponent_model = null;
        private PlayerCharacter my_pc_data = null;
        private PlayerCharacter opponent_pc_data = null;
        private GuardianModel my_leader_guarian = null;
        private GuardianModel opponent_leader_guardian = null;

        /// <summary>
        /// Passed to each added ModifyRenderQueue as queue_offset on top of the TRANSLUCENT base.
        /// </summary>
        public int char_render_queue_offset = 81;

        public float char_scale = 0.45f;

        /// <summary>
        /// The begin button starts hidden and gets no callback here; only the back button is wired.
        /// </summary>
        void InitSingleton()
        {
            instance = this;
            gameObject.SetActive(false);
            btn_back.SetCallback(gameObject, "OnBtnBack");
            btn_begin.gameObject.SetActive(false);
        }

        /// <summary>
        /// The opponent side must be built after SetOpponentPc stores opponent_pc_data, because the
        /// guardian lookup reads that field.
        /// </summary>
        public IEnumerator Show(PlayerCharacter opponent_pc)
        {
            InputModule.LayerUp(); BaseControl.SetInputLayer(transform, InputModule.layer);
            gameObject.SetActive(true);
            FadeIn();
            yield return new WaitForSeconds(fade_duration);
            yield return StartCoroutine(SetMyPc());
            yield return StartCoroutine(SetOpponentPc(opponent_pc));
            yield return new WaitForSeconds(1f);
            char_light.gameObject.SetActive(true);
        }

        /// <summary>
        /// Lowers the input layer raised in Show.
        /// </summary>
        public void Hide()
        {
            InputModule.LayerDown();
            FadeOut();
        }

        void OnFadeEnd(bool is_fade_out)
        {
            if (is_fade_out)
                gameObject.SetActive(false);
        }

        public void OnBtnBack()
        {
            Hide();
            UI_PvP.instance.Show();
        }

        /// <summary>
        /// Looks up the opponent's guardians by the "AccountId:AccountType" key and only logs their
        /// names.
        /// </summary>
        public void OnBtnBegin()
        {
            List<GarriNex.SandBox.Guardian> list_guardians = null;
            string key = this.opponent_pc_data.AccountId + ":" + this.opponent_pc_data.AccountType;
            if (Friends.instance.guardians_list.TryGetValue(key, out list_guardians))
            {
                foreach (Guardian guardian in list_guardians)
                {
                    Debug.Log("Opponent Guardian Name : " + guardian.GetName());
                }
            }
        }

        public IEnumerator SetMyPc()
        {
            my_pc_data = GarriNexSandBox.instance.GetGameUserInfo().GetCurCharacter();
            txt_my_pc_name.SetText(my_pc_data.Name);

            yield return StartCoroutine(_RefreshCharModel(my_pc_data, true));
        }

		public IEnumerator SetOpponentPc(PlayerCharacter opponent_pc)
		{
            opponent_pc_data = opponent_pc;
            txt_opponent_name.SetText(opponent_pc.Name);

            yield return StartCoroutine(_RefreshCharModel(opponent_pc, false));
        }

        /// <summary>
        /// One AssetLoadResult is reused for the character and then the guardian, so obj_result is
        /// read right after each create call.
        /// </summary>
        public IEnumerator _RefreshCharModel(PlayerCharacter pc_data, bool my_pc)
        {
            ModifyRenderQueue script = null;
            AssetLoadResult ar = new AssetLoadResult();
            yield return StartCoroutine(CharModel.CreateModel(pc_data, ar));
            if (my_pc)
            {
                // 캐릭터 생성
                if (my_pc_model != null)
                {
                    Destroy(my_pc_model.gameObject);
                    my_pc_model = null;
                }

                if (ar.obj_result != null)
                {
                    GameObject new_o = (GameObject)ar.obj_result;
                    my_pc_model = new_o.GetComponent<CharModel>();
                    
                    my_pc_model.transform.position = char_pos.position;
                    // The scale multiplies the prefab's own scale, so a scale of 1 becomes 0.45
                    // with the default char_scale.
                    my_pc_model.transform.localScale = my_pc_model.transform.localScale * char_scale;
                    my_pc_model.transform.localRotation = char_pos.transform.localRotation;
                    // World position and rotation are set first; assigning parent keeps the world
                    // position.
                    my_pc_model.transform.parent = char_pos.transform;
                    my_pc_model.Start_Stand();

                    // children is set to true so the queue change covers the model's child objects
                    // too.
                    script = my_pc_model.gameObject.AddComponent<ModifyRenderQueue>();
                    script.children = true;
                    script.queue_base = ModifyRenderQueue.QueueTag.TRANSLUCENT;
                    script.queue_offset = char_render_queue_offset;
                    script.Reset();
                }

                // 대장
                if (my_leader_guarian != null)
                {
                    Destroy(my_leader_guarian.gameObject);
                    my_leader_guarian = null;
                }

                // The player's leader guardian comes straight from the character data; with none,
                // only the old guardian is removed.
                if (pc_data.GetLeaderGuardian() != null)
                {
                    yield return StartCoroutine(GuardianModel.CreateModel(pc_data.GetLeaderGuardian(), ar));
                    if (ar.obj_result != null)
                    {
                        GameObject new_o = (GameObject)ar.obj_result;
                        my_leader_guarian = new_o.GetComponent<GuardianModel>();

                        my_leader_guarian.transform.position = my_leader_pos.position;
                        my_leader_guarian.transform.localScale = my_leader_guarian.transform.localScale * char_scale;
                        my_leader_guarian.transform.localRotation = my_leader_pos.transform.localRotation;
                        my_leader_guarian.transform.parent = my_leader_pos.transform;
                        my_leader_guarian.Start_Stand();

                        script = my_leader_guarian.gameObject.AddComponent<ModifyRenderQueue>();
                        script.children = true;
                        script.queue_base = ModifyRenderQueue.QueueTag.TRANSLUCENT;
                        script.queue_offset = char_render_queue_offset;
                        script.Reset();
                    }
                }
            }
            else
            {
                if (opponent_model != null)
                {
                    Destroy(opponent_model.gameObject);
                    opponent_model = null;
                }

                if (ar.obj_result != null)
                {
                    GameObject new_o = (GameObject)ar.obj_result;
                    opponent_model = new_o.GetComponent<CharModel>();

                    opponent_model.transform.position = oppo_pos.position;
                    opponent_model.transform.localScale = opponent_model.transform.localScale * char_scale;
                    opponent_model.transform.localRotation = oppo_pos.transform.localRotation;
                    opponent_model.transform.parent = oppo_pos.transform;
                    opponent_model.Start_Stand();

                    script = opponent_model.gameObject.AddComponent<ModifyRenderQueue>();
                    script.children = true;
                    script.queue_base = ModifyRenderQueue.QueueTag.TRANSLUCENT;
                    script.queue_offset = char_render_queue_offset;
                    script.Reset();
                }

                // 대장
                if (opponent_leader_guardian != null)
                {
                    Destroy(opponent_leader_guardian.gameObject);
                    opponent_leader_guardian = null;
                }

                // The opponent's guardians come from Friends' cached list under the same key. If
                // the key is missing, list_guardians stays null and no guardian is shown.
                List<GarriNex.SandBox.Guardian> list_guardians = null;
                string guardian_key = this.opponent_pc_data.AccountId + ":" + this.opponent_pc_data.AccountType;
				Friends.instance.guardians_list.TryGetValue(guardian_key, out list_guardians);

				// Deck slot 5 holds the uid used for the leader guardian; 0 means no leader. The
				// deck must have at least six entries.
				long[] deck = this.opponent_pc_data.GetSkillSelected().GetDeck().ToArray();
                if (list_guardians != null && deck[5]!=0)
                {
                    foreach (GarriNex.SandBox.Guardian g in list_guardians)
                    {
                        if (g.GuardianUid == deck[5])
                        {
                            yield return StartCoroutine(GuardianModel.CreateModel(g, ar));
                            if (ar.obj_result != null)
                            {
                                GameObject new_o = (GameObject)ar.obj_result;
                                opponent_leader_guardian = new_o.GetComponent<GuardianModel>();

                                opponent_leader_guardian.transform.position = oppo_leader_pos.position;
                                opponent_leader_guardian.transform.localScale = opponent_leader_guardian.transform.localScale * char_scale;
                                opponent_leader_guardian.transform.localRotation = oppo_leader_pos.transform.localRotation;
                                opponent_leader_guardian.transform.parent = oppo_leader_pos.transform;
                                opponent_leader_guardian.Start_Stand();

                                script = opponent_leader_guardian.gameObject.AddComponent<ModifyRenderQueue>();
                                script.children = true;
                                script.queue_base = ModifyRenderQueue.QueueTag.TRANSLUCENT;
                                script.queue_offset = char_render_queue_offset;
                                script.Reset();
                            }

							// Only the first guardian with a matching uid is built.
							break;
                        }
                    }

                }

            }
        }
    }
}
