/*
 * Shows one crafting slot as locked, empty, in progress or completed, and wires its three buttons.
 * Setup binds a CraftSlot and forces a refresh. Update then redraws whenever the slot's revision
 * changes or the refresh timer elapses; RefreshData sets that timer to one second while a
 * countdown is shown and to sixty seconds otherwise. The button handlers open purchase popups or
 * send the completion request.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TelteLor;
using TelteLor.UI;
using TelteLor.Scene;
using TelteLor.MiniJSON;
using GarriNex.SandBox;
using GarriNex;
using GarriNex.Popup;

namespace GarriNex.MainUI
{
    public class UI_Craft_ActiveSlot : MonoBehaviour
    {
        public ButtonControl btn_unlock;
        public ButtonControl btn_complete;
        public ButtonControl btn_finish;

        public MeshSprite board;
        public MeshSprite icon;
        public MeshSprite glass;
        public TextLabel remain_time;

        public Texture frame_skill;
        public Texture frame_lock;

        CraftSlot craft_slot;
        SkillTrainingDummy training_dummy;
        int revision_id = 0;
        float next_update_time = 0.0f;
    
        void Start () {

            // Handlers are attached by method name on this game object.
            btn_unlock.SetCallback( gameObject, "OnBtnUnlock" );
            btn_complete.SetCallback( gameObject, "OnBtnComplete" );
            btn_finish.SetCallback( gameObject, "OnBtnFinish" );
        }
	
        void Update () {
            if (craft_slot == null)
                return;

            // A revision change redraws at once; the timer keeps the remaining-time text ticking
            // when the revision does not change.
            if (craft_slot.revision != revision_id || Time.time >= next_update_time)
            {
                revision_id = craft_slot.revision;
                RefreshData();
            }

        }

        void RefreshData()
        {
            // States are checked in order: locked, then empty, then occupied. An occupied slot is
            // either completed, showing the complete button, or running, showing the finish button
            // and a countdown.
            if (craft_slot.IsLocked())
            {
                MakeLock();
                next_update_time = Time.time + 60.0f;
            }
            else if (!craft_slot.IsOccupied())
            {
                MakeEmpty();
                next_update_time = Time.time + 60.0f;
            }
            else
            {
                icon.gameObject.SetActive(true);
                glass.gameObject.SetActive(true);           
                btn_unlock.gameObject.SetActive(false);

                btn_complete.gameObject.SetActive(true);
                board.SetTexture(frame_skill);
                icon.SetTexture(craft_slot.GetIconTexture(), AssetType.etc);
                if (craft_slot.IsCompleted())
                {
                    btn_complete.gameObject.SetActive(true);
                    btn_finish.gameObject.SetActive(false);
                    remain_time.gameObject.SetActive(false);

                    next_update_time = Time.time + 60.0f;
                }
                else
                {
                    btn_complete.gameObject.SetActive(false);
                    btn_finish.gameObject.SetActive(true);

                    next_update_time = Time.time + 1.0f;

                    remain_time.gameObject.SetActive(true);
                    remain_time.SetText(craft_slot.GetRemainTimeText());
                }
            }


        }

        public void Setup(CraftSlot cs)
        {
            craft_slot = cs;
            // -1 and 0 make the first Update after binding redraw regardless of the slot's
            // revision.
            revision_id = -1;
            next_update_time = 0;
        }

        public void MakeEmpty()
        {
            icon.gameObject.SetActive(false);
            glass.gameObject.SetActive(true);
            remain_time.gameObject.SetActive(false);

            btn_unlock.gameObject.SetActive(false);
            btn_complete.gameObject.SetActive(false);
            btn_finish.gameObject.SetActive(false);
            board.SetTexture(frame_skill);
        }

        public void MakeLock()
        {
            icon.gameObject.SetActive(false);
            glass.gameObject.SetActive(false);
            remain_time.gameObject.SetActive(false);

            btn_unlock.gameObject.SetActive(true);
            btn_complete.gameObject.SetActive(false);
            board.SetTexture(frame_lock);
        }

        void OnBtnUnlock(ButtonControl b)
        {
            UI_Popup_Buy.Spawn_ExpandCraftSlot();
        }

        IEnumerator OnBtnComplete(ButtonControl b)
        {
            // Clicks are ignored unless the slot is completed.
            if (!craft_slot.IsCompleted()) yield break;

            // The input layer is raised for the length of the request and lowered after it
            // returns.
            InputModule.LayerUp();
            JsonDic result = new JsonDic();
            yield return GarriNexSandBox.instance.ProduceItemCompleteReq(craft_slot.slot_id, 0, result);
            InputModule.LayerDown();
        }

        void OnBtnFinish(ButtonControl b)
        {
            // The buy-now popup receives the slot id and the cash price to finish the craft at
            // once.
            Dictionary<string, long> buy_param = new Dictionary<string, long>();
            buy_param["slot_id"] = craft_slot.slot_id;
            buy_param["ruby"] = craft_slot.GetNowCompleteCash();

            UI_Popup_Buy.Spawn_BuyNowComplete(UI_Popup_Buy.MsgBoxType.Craft, buy_param);
        }
    }
}
