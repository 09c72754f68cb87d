/*
 * Paged PvP ranking board that loads ranks from the server and pages by scroll position. Setup
 * raises update_ranks. Update then runs CheckRefresh and, when no load is running, starts the
 * RefreshRanks coroutine. That coroutine requests one page, builds the item list from PvpRanking's
 * cached data walking rank by rank, and rebuilds the pooled item rows. CheckRefresh compares
 * pivot_refresh with the first and last rows to step the page down or up. It saves each page's
 * starting rank in dic_start_num so going back restores the same rows.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using TelteLor.UI;

using GarriNex.SNS;
using GarriNex.SandBox;

namespace GarriNex.MainUI
{
    public class UI_PvP_Ranking : ScrollBoardControl
    {
        public static UI_PvP_Ranking instance = null;

        public UI_LoadingIndicator loading;
        public UI_PvP_Ranking_Item item_source;
        public Transform pivot_refresh;
        public float begin_distance;
        public float end_distance;
        public Transform ref_pos_obj;
        public Vector3 ref_pos = new Vector3();
        /// <summary>
        /// Rank number at which the current page's walk begins; reset to 1 for page 1.
        /// </summary>
        private int start_item_num = 1;
        /// <summary>
        /// Last rank that returned data in the latest walk; the next page starts from it.
        /// </summary>
        private int cur_last_item_num = 1;
        public Texture[] tex_char;
        /// <summary>
        /// Time.time before which scroll-triggered paging is ignored; each page step or empty-page
        /// back-off pushes it 3 seconds ahead.
        /// </summary>
        private float next_time_refresh_able;
        private int current_ranking_page = 1;
        private bool is_last_page = false;
        /// <summary>
        /// Page number to starting rank, filled on each successful load and read when paging
        /// backwards.
        /// </summary>
        private Dictionary<int, int> dic_start_num = new Dictionary<int, int>();

        public int one_page_count = 50;

        /// <summary>
        /// Scales for rank labels, indexed 0..2 by UI_PvP_Ranking_Item.Setup depending on how many
        /// digits the rank has.
        /// </summary>
        public Vector3[] rank_size;

        /// <summary>
        /// CheckRefresh may raise update_ranks in the same frame; updating_ranks stops a second
        /// RefreshRanks from starting while one is running.
        /// </summary>
        public override void Update()
        {
            CheckRefresh();
            if (update_ranks && !updating_ranks)
            {
                update_ranks = false;
                StartCoroutine(RefreshRanks());
            }
            base.Update();
        }

        private bool update_ranks = false;
        private bool updating_ranks = false;
        
        public bool IsUpdating()
        {
            return updating_ranks;
        }
        

        /// <summary>
        /// Requests a reload of page 1 on the next Update; start_item_num is reset to 1 inside
        /// RefreshRanks when the page is 1.
        /// </summary>
        public void Setup()
        {
            update_ranks = true;
            current_ranking_page = 1;
            always_scroll = true;
        }

        /// <summary>
        /// Spawns a row from the pool and clears the icon texture and picture left from earlier use
        /// before attaching it under scroll_root.
        /// </summary>
        UI_PvP_Ranking_Item MakeItem()
        {
            Transform t = TelteLor.Scene.Pool.Spawn(item_source.transform);
            t.gameObject.SetActive(true);
            UI_PvP_Ranking_Item ret = t.GetComponent<UI_PvP_Ranking_Item>();
            ret.icon_char.DiscardTexture();
            ret.picture.Setup(null);
            ret.owner = this;
            TelteLor.Scene.ChildAttachData.AttachToParent(scroll_root, ret.transform);
            return ret;
        }

        public override void RemoveAllItems()
        {
            // ref_pos_obj may be parented to the first row, so it is moved out before the rows are
            // despawned.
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
        /// Runs as a coroutine with updating_ranks set for its whole length. Every exit path hides
        /// the loading indicator, and paths after LayerUp also call LayerDown.
        /// </summary>
        IEnumerator RefreshRanks()
        {
            updating_ranks = true;
            HideItem(item_source.transform);

            if (current_ranking_page < 1)
            {
                Debug.LogError("Invalid Ranking Page Value !!");
                updating_ranks = false;
                yield break;
            }

            loading.gameObject.SetActive(true);
            TelteLor.InputModule.LayerUp();

            TelteLor.MiniJSON.JsonDic result = new TelteLor.MiniJSON.JsonDic();
            // The request fills result in place and is expected to refresh PvpRanking's cached
            // data that the loop below reads.
            yield return GarriNexSandBox.instance.GetPvpRankingReq(current_ranking_page, result);
            if (result.GetString("result") == "ok")
            {
                dic_start_num[current_ranking_page] = start_item_num;
            }
            else
            {
                loading.gameObject.SetActive(false);
                // On failure the page number falls back to the page PvpRanking reports, and the
                // current rows are kept.
                current_ranking_page = PvpRanking.GetInstance().current_page;
                updating_ranks = false;
                TelteLor.InputModule.LayerDown();
                yield break;
            }
            TelteLor.MiniJSON.JsonDic rank_info = result.GetDic("rank_info");
            List<object> pvp_ranking = rank_info.GetArray("list");

            int result_count = pvp_ranking.Count;

            // The loop runs result_count times, once per rank probed rather than once per row.
            if (current_ranking_page == 1)
            {
                start_item_num = 1;
            }

            List<PvpRankerInfo> vaild_list = new List<PvpRankerInfo>();
            is_last_page = false;

            int same_rank_count = 0;
            int confirm_rank = 0;
            Debug.Log("Result Count :::  " + result_count.ToString());
            // Tied players share a rank, so the probe skips ahead by the number of entries found.
            // Example: start 1, rank 1 has one entry and rank 2 has two, so probes go 1, 2, then
            // 4. The walk stops and marks the last page once the next rank would exceed 200.
            for (int i = 0; i < result_count; i++)
            {
                if (start_item_num + same_rank_count > 200)
                {
                    is_last_page = true;
                    break;
                }
                confirm_rank = start_item_num + same_rank_count;

                List<PvpRankerInfo> same_ranker = PvpRanking.GetInstance().GetRankingData(confirm_rank);
                if (same_ranker != null)
                {
                    foreach (PvpRankerInfo pri in same_ranker)
                    {
                        if (pri != null)
                        {
                            vaild_list.Add(pri);
                        }
                    }
                    cur_last_item_num = confirm_rank;
                    if (same_ranker.Count > 0)
                    {
                        same_rank_count += (same_ranker.Count);
                    }
                }
                else
                {
                    // A rank with no cached data advances the probe by one.
                    same_rank_count++;
                }
            }

            // 리프레쉬 결과가 0일떄 다시 이전 페이지로.
            if (current_ranking_page > 1 && vaild_list.Count == 0)
            {
                loading.gameObject.SetActive(false);

                PostBuildItemList();

                current_ranking_page--;

                updating_ranks = false;
                next_time_refresh_able = Time.time + 3f;
                TelteLor.InputModule.LayerDown();
                yield break;
            }

            // Example: with 50 rows per page and 180 users, page 4 gives 200 >= 180, so it is the
            // last page.
            if (current_ranking_page * one_page_count >= PvpRanking.GetInstance().total_user_count)
            {
                is_last_page = true;
            }
            else if (!is_last_page)
            {
                if (vaild_list.Count > 0)
                {
                    is_last_page = false;
                }
                else
                {
                    is_last_page = true;
                }
            }
            

            // Old rows are returned to the pool only after the new data is known to be usable.
            RemoveAllItems();
            List<UI_PvP_Ranking_Item> item_list = new List<UI_PvP_Ranking_Item>();
            bool first = true;
            foreach (PvpRankerInfo pri in vaild_list)
            {
                UI_PvP_Ranking_Item item = MakeItem();
                // The first row carries ref_pos_obj at offset ref_pos; CheckRefresh uses it as the
                // bottom marker when there are few rows.
                if (first)
                {
                    ref_pos_obj.transform.parent = item.transform;
                    ref_pos_obj.transform.localPosition = ref_pos;
                    first = false;
                }
                item.Setup(pri);
                item_list.Add(item);
            }

            items = item_list.ToArray();
            PostBuildItemList();
            loading.gameObject.SetActive(false);
            TelteLor.InputModule.LayerDown();
            updating_ranks = false;
        }

        /// <summary>
        /// Paging is checked only with rows present, no load running, more users than one page
        /// holds, and the 3 second cooldown passed.
        /// </summary>
        void CheckRefresh()
        {
            if (items == null || items.Length == 0 || updating_ranks)
            {
                return;
            }

            if (one_page_count > PvpRanking.GetInstance().total_user_count)
            {

            }
            else
            {
                if (next_time_refresh_able < Time.time)
                {
                    // pivot_refresh above the first row means the list was pulled down, which
                    // loads the previous page from its saved start rank.
                    if (pivot_refresh.position.y > items[0].transform.position.y)
                    {
                        if (current_ranking_page > 1)
                        {
                            current_ranking_page--;
                            update_ranks = true;
                            next_time_refresh_able = Time.time + 3f;
                            start_item_num = dic_start_num[current_ranking_page];
                        }
                    }
                    else
                    {
                        // With four or fewer rows, ref_pos_obj on the first row stands in for the
                        // last row as the trigger for the next page.
                        if (items.Length <= 4)
                        {
                            if (pivot_refresh.position.y < ref_pos_obj.transform.position.y && !is_last_page)
                            {
                                dic_start_num[current_ranking_page] = start_item_num;
                                // The next page's walk starts from the last rank that returned
                                // data on this page.
                                start_item_num = cur_last_item_num;
                                current_ranking_page++;
                                update_ranks = true;
                                next_time_refresh_able = Time.time + 3f;
                            }
                        }
                        else
                        {
                            if (pivot_refresh.position.y < items[items.Length - 1].transform.position.y && !is_last_page)
                            {
                                dic_start_num[current_ranking_page] = start_item_num;
                                start_item_num = cur_last_item_num;
                                current_ranking_page++;
                                update_ranks = true;
                                next_time_refresh_able = Time.time + 3f;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reloads the current page on the next Update, keeping page and start rank.
        /// </summary>
        public void SetRefresh()
        {
            update_ranks = true;
        }
    }
}
