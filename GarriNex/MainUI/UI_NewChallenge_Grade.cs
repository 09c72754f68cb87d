/*
 * A grade reward list popup built on a scroll board. The lazy singleton loads the prefab, and
 * InitSingleton caches the PopupPanel used for fades. Show raises the input layer and starts
 * _RefreshRanks, which waits for the user's challenge ref id, sorts grade records by max_score in
 * descending order and rebuilds the items from pooled copies of item_source. Closing lowers the
 * layer and fades out, and OnFadeEnd then deactivates the object.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using GarriNex.SandBox;

using GarriNex.Field;

using TelteLor;
using TelteLor.UI;
using TelteLor.MiniJSON;
using TelteLor.Scene;

namespace GarriNex.MainUI
{
    public class UI_NewChallenge_Grade : ScrollBoardControl 
    {
        private static UI_NewChallenge_Grade _instance;
        public static UI_NewChallenge_Grade instance 
        {  get
            {
                if (_instance == null)
                {
                    GameObject new_o = GameObject.Instantiate(Resources.Load("ui/UI_NewChallenge_Grade", typeof(GameObject))) as GameObject;
                    _instance = new_o.GetComponent<UI_NewChallenge_Grade>();

                    if (_instance != null)
                    {
                        MainUI_AttachData.AttachToCamera(_instance);
                        new_o.SetActive(true);
                        _instance.SendMessage("InitSingleton");
                    }
                }

                return _instance;
            }
        }

        public UI_NewChallenge_Grade_Item item_source;

        public ButtonControl btn_close;

        PopupPanel popup_panel;
        
        /// <summary>
        /// Last ref id read from the user's challenge info; 0 means none has been read yet.
        /// </summary>
        int cur_challenge_ref_id;
        
        void InitSingleton()
        {
            popup_panel = GetComponent<PopupPanel>();

            gameObject.SetActive(false);

            btn_close.SetCallback(gameObject, "OnBtnClose");
        }

         /// <summary>
         /// popup_panel is set by InitSingleton, which the instance getter sends, so Show needs an
         /// instance obtained through that getter.
         /// </summary>
         public void Show()
         {  gameObject.SetActive(true);
           
            popup_panel.FadeIn();
            
            InputModule.LayerUp();
            BaseControl.SetInputLayer(transform, InputModule.layer);

            StartCoroutine(_RefreshRanks());
        }
        
        IEnumerator _RefreshRanks()
        {
            HideItem(item_source.transform);

            // Polls every 0.1 seconds until the id read before a wait is nonzero and still matches
            // after it. Starting from 0 with a RefId of 5, one wait is enough.
            while (cur_challenge_ref_id == 0 || cur_challenge_ref_id != SandBox.GarriNexSandBox.instance.GetGameUserInfo().GetNewChallengeModeInfo().RefId)
            {
                cur_challenge_ref_id = SandBox.GarriNexSandBox.instance.GetGameUserInfo().GetNewChallengeModeInfo().RefId;

                yield return new WaitForSeconds(.1f);
            }

            List<UI_NewChallenge_Grade_Item> item_list = new List<UI_NewChallenge_Grade_Item>();

            List<RefNewChallengeModeGrade.RefNewChallengeModeGrade_Record> grade_list = RefNewChallengeModeGrade.GetInstance().GetList();

            // Highest max_score comes first. Equal scores have no guaranteed order, because
            // List.Sort is not stable.
            grade_list.Sort(new CompareGradeInfo());

            // Old items are removed before new ones are spawned. Assigning items and calling
            // PostBuildItemList hands the new set to the base scroll board.
            RemoveAllItems();

            foreach (RefNewChallengeModeGrade.RefNewChallengeModeGrade_Record rmr in grade_list)
            {
                UI_NewChallenge_Grade_Item new_item = MakeItem();
                new_item.Setup(rmr);

                item_list.Add(new_item);
            }

            items = item_list.ToArray();
            PostBuildItemList();

            yield return 0;
        }
        
        void OnBtnClose(ButtonControl b)
        {  
           // Pairs with the LayerUp in Show.
           InputModule.LayerDown();

           popup_panel.FadeOut();
        }
        
        void OnFadeEnd(bool is_fade_out)
        {
            if (is_fade_out)
            {   
                gameObject.SetActive(false);
            }
        }

        public class CompareGradeInfo : IComparer<RefNewChallengeModeGrade.RefNewChallengeModeGrade_Record>
        {
            public int Compare(RefNewChallengeModeGrade.RefNewChallengeModeGrade_Record a, RefNewChallengeModeGrade.RefNewChallengeModeGrade_Record b)
            {
                // Gives descending order: a=100 and b=50 returns -1, so a sorts first.
                if (a.max_score < b.max_score)
                    return 1;
                if (a.max_score > b.max_score)
                    return -1;

                return 0;
            }
        }

        private UI_NewChallenge_Grade_Item MakeItem()
        {
            // Items come from the pool, are activated and attached under scroll_root; owner links
            // each item back to this board.
            Transform new_item = Pool.Spawn(item_source.transform);
            new_item.gameObject.SetActive(true);
            UI_NewChallenge_Grade_Item item = new_item.GetComponent<UI_NewChallenge_Grade_Item>();
            item.owner = this;

            ChildAttachData.AttachToParent(scroll_root, item.transform);

            return item;
        }

        public override void Update()
        {
            base.Update();
        }
    }
}
