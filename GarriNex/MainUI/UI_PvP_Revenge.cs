/*
 * Revenge list on the PvP screen that loads the opponents who can be taken revenge on and shows
 * them as pooled rows with an expandable description. Setup hides the row template and the
 * description panel and raises update_ranks. Update then starts RefreshRanks, which makes one
 * server request, rebuilds rows from PvpRevenge's data, and shows an error popup on failure.
 * Selecting a row attaches the description under it, grows the row by the panel height and scrolls
 * to it. Selecting the same row again collapses it.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using TelteLor.UI;

using GarriNex.SNS;
using GarriNex.SandBox;

namespace GarriNex.MainUI
{
    public class UI_PvP_Revenge : ScrollBoardControl
    {
        public static UI_PvP_Revenge instance = null;

        public UI_LoadingIndicator loading;
        public UI_PvP_Revenge_Item item_source;
        public UI_PvP_Revenge_Desc item_desc;

        public Transform ref_pos_obj;
        public Vector3 ref_pos = new Vector3();

        public Texture[] board_texs;

        /// <summary>
        /// Deselects the previous row, reparents the single shared description panel under the new
        /// row and fills it. The panel then fades in from a faded-out state.
        /// </summary>
        protected override void OnSelChanged(ScrollBoardItem new_item)
        {
            UI_PvP_Revenge_Item _new_item = (UI_PvP_Revenge_Item)new_item;
            if (selected_item)
            {
                selected_item.OnDeselected();
            }
            new_item.OnSelected();
            selected_item = new_item;
            item_desc.gameObject.SetActive(true);
            TelteLor.Scene.ChildAttachData.AttachToParent(new_item.transform, item_desc.gameObject);
            item_desc.Setup(new_item as UI_PvP_Revenge_Item);

            // The selected row grows to include the panel. Example: item_height 100 and a panel
            // height of 60 give a target_height of 160.
            new_item.target_height = _new_item.item_height + item_desc.GetHeight();
            item_desc.SetFadeOut();
            item_desc.FadeIn();
            force_scroll_to_item = new_item;
            force_scroll_to_top = true;
        }

        public void CallSelChanged(ScrollBoardItem new_item)
        {
            OnSelChanged(new_item);
        }

        /// <summary>
        /// Hides the shared description panel and clears the selection.
        /// </summary>
        protected override void OnSameSelClicked()
        {
            if (selected_item)
            {
                HideItem(item_desc.transform);
                selected_item.OnDeselected();
                selected_item = null;
            }
        }

        public void CallSameSelClicked()
        {
            OnSameSelClicked();
        }

        public int one_page_count = 50;

        public override void Update()
        {
            // updating_ranks keeps a second load from starting while one is running.
            if (update_ranks && !updating_ranks)
            {
                update_ranks = false;
                StartCoroutine(RefreshRanks());
            }
            base.Update();
        }

        private bool update_ranks = false;
        private bool updating_ranks = false;
        
        public void Setup()
        {
            HideItem(new Component[] { item_source, item_desc });
            update_ranks = true;
            always_scroll = true;
        }

        /// <summary>
        /// Spawns a pooled row and clears the icon texture and picture left from earlier use.
        /// </summary>
        UI_PvP_Revenge_Item MakeItem()
        {
            Transform t = TelteLor.Scene.Pool.Spawn(item_source.transform);
            t.gameObject.SetActive(true);
            UI_PvP_Revenge_Item ret = t.GetComponent<UI_PvP_Revenge_Item>();
            ret.icon_char.DiscardTexture();
            ret.picture.Setup(null);
            ret.owner = this;
            TelteLor.Scene.ChildAttachData.AttachToParent(scroll_root, ret.transform);
            return ret;
        }

        public override void RemoveAllItems()
        {
            // ref_pos_obj is moved out of the rows before they are despawned.
            ref_pos_obj.transform.parent = scroll_root.parent;

            if (init_scroll_pos_set)
            {
                scroll_root.localPosition = new Vector3(scroll_root.localPosition.x, init_scroll_pos, scroll_root.localPosition.z);
            }
            smooth_scroll = false;
            force_scroll_to_item = null;
            if (items != null)
            {
                foreach (TelteLor.UI.ScrollBoardItem item in items)
                {
                    TelteLor.Scene.Pool.Despawn(item.transform);
                }
                items = null;
                PostBuildItemList();
            }
        }

        /// <summary>
        /// The whole list comes from a single request, with no paging.
        /// </summary>
        IEnumerator RefreshRanks()
        {
            updating_ranks = true;
            HideItem(item_source.transform);

            loading.gameObject.SetActive(true);
            TelteLor.InputModule.LayerUp();

            TelteLor.MiniJSON.JsonDic result = new TelteLor.MiniJSON.JsonDic();
            yield return GarriNexSandBox.instance.LoadUserPvpRevengeReq(result);
            if (result.GetString("result") == "ok")
            {
                // 성공
            }
            else
            {
                loading.gameObject.SetActive(false);
                TelteLor.InputModule.LayerDown();
                updating_ranks = false;
                // The server's result string is passed to the common request-error popup, and the
                // existing rows are kept.
                Popup.UI_Popup.Spawn_CommonSendReqError(result.GetString("result"));
                yield break;
            }

            // Rows follow the order of PvpRevenge's cached list, which the request above is
            // expected to refresh.
            List<PvpRevengeOpponentInfo> list_revenge = PvpRevenge.GetInstance().GetRevengeData();

            RemoveAllItems();
            List<UI_PvP_Revenge_Item> item_list = new List<UI_PvP_Revenge_Item>();
            foreach (PvpRevengeOpponentInfo pro in list_revenge)
            {
                UI_PvP_Revenge_Item item = MakeItem();
                item.Setup(pro);
                item_list.Add(item);
            }

            items = item_list.ToArray();
            PostBuildItemList();
            loading.gameObject.SetActive(false);
            TelteLor.InputModule.LayerDown();
            updating_ranks = false;
        }

        /// <summary>
        /// Reloads the list on the next Update.
        /// </summary>
        public void SetRefresh()
        {
            update_ranks = true;
        }

    }
}
