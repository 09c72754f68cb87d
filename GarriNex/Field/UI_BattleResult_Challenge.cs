/*
 * Challenge-mode result sub-panel. Setup fills the score texts and binds the town and challenge
 * buttons. When the new_challenge_mode patch is applied, it also builds reward slots from the data
 * SetRewardInfo stored earlier. Score rewards form a row running left from x = 0, and new-rank
 * rewards snap to preset pos_item anchors chosen by how many there are. Item slots are registered
 * with UI_BattleResult so its touch handling can show their descriptions; coin, ruby and
 * friendship-point slots are not registered.
 */
using System.Collections.Generic;

using GarriNex.MainUI;

using GarriNex.SandBox;

using TelteLor;
using TelteLor.Audio;
using TelteLor.Scene;
using TelteLor.UI;

using UnityEngine;

namespace GarriNex.Field
{

public class UI_BattleResult_Challenge : MonoBehaviour
{
    public TextLabel txt_score;
    public TextLabel txt_total_score;
    public TextLabel btn_town_text;
    public TextLabel txt_rank_title = null;


    public ButtonControl btn_town;
    public ButtonControl btn_challenge;

    /// <summary>
    /// Anchors for new-rank rewards. Indices 0 to 2 serve one or three items and 3 and 4 serve two,
    /// so at least five entries are needed.
    /// </summary>
    public Transform[] pos_item = null;


    public AlphaFader root_items;
    public Transform new_rank_item_root;
    public Transform item_root;
    /// <summary>
    /// Template cloned for item rewards. Setup moves it under this panel and hides it, so it is not
    /// a child of item_root when Start_Item clears that root.
    /// </summary>
    public UI_Booties_Item item_source;
    /// <summary>
    /// Template cloned for coin, ruby and friendship-point slots.
    /// </summary>
    public UI_Booties_Item item_source_extra;
    public AudioClip a_item_get;
    /// <summary>
    /// Filled by SetRewardInfo and read by Start_Item and Check_NewRank_Item.
    /// </summary>
    Reward_Info reward_info = new Reward_Info();


    private void Update()
    {
    }

    public void Setup()
    {
        item_source.transform.parent = transform;
        item_source.gameObject.SetActive(false);

        item_source_extra.transform.parent = transform;
        item_source_extra.gameObject.SetActive(false);

        FieldBattleContext battle_info = FieldControl.instance.GetBattleContext();
        ChallengeModeInfo user_info = GarriNexSandBox.instance.GetGameUserInfo().GetChallengeModeInfo();

        // The reward root stays hidden until Start_Item fades it in.
        root_items.gameObject.SetActive(false);

        // N0 adds group separators and drops decimals, so 12345 shows as 12,345 in an English
        // culture.
        txt_score.SetText(battle_info.ChallengeModeScore.ToString("N0"));
        txt_total_score.SetText(user_info.AccumulatedScore.ToString("N0"));
        btn_town.SetCallback(gameObject, "OnBtnTown");
        btn_challenge.SetCallback(gameObject, "OnBtnChallenge");

        // Both buttons are re-enabled on each Setup, because pressing either one disables both.
        btn_town.btn_enable = true;
        btn_challenge.btn_enable = true;

        btn_town_text.SetText(MultiLangTable.GetString("STAGE_BTN_TOWN"));
        btn_town_text.SetColor(Color.white);

        {
            // If main quest 1 is completed, the town button switches to the quest-reward text in
            // yellow.
            QuestMainData data = UserQuest.GetInstance().GetQuestMainData(1);
            if (data != null)
            {
                if (data.IsCompleted())
                {
                    btn_town_text.SetText(MultiLangTable.GetString("BATTLE_REWARD_TOWN_GET_QUEST"));
                    btn_town_text.SetColor(Color.yellow);
                }
            }
        }

        // The patch flag picks the layout. With the patch, the accumulated total is hidden and
        // reward slots are built; without it, the total is shown and the rank-reward area is
        // hidden.
        if (VersionConfig.IsPatchApplied("new_challenge_mode"))
        {
            txt_total_score.gameObject.SetActive(false);

            Start_Item();
            Check_NewRank_Item();
        }
        else
        {
            txt_total_score.gameObject.SetActive(true);
            new_rank_item_root.gameObject.SetActive(false);
        }        
    }

    void OnBtnTown(ButtonControl b)
    {
        // Disables both buttons, hides the result popup and ends the battle toward town;
        // OnBtnChallenge does the same toward the map.
        btn_town.btn_enable = false;
        btn_challenge.btn_enable = false;
        UI_BattleResult.instance.Hide();
        FieldControl.instance.End_EndBattle(FieldControl.EndBattleType.Town);
    }

    void OnBtnChallenge(ButtonControl b)
    {
        btn_town.btn_enable = false;
        btn_challenge.btn_enable = false;
        UI_BattleResult.instance.Hide();
        FieldControl.instance.End_EndBattle(FieldControl.EndBattleType.Map);
    }

    UI_Booties_Item MakeNewItem()
    {
        // Clones the template, activates it and attaches it under item_root through
        // ChildAttachData.
        GameObject new_slot = (GameObject) Instantiate(item_source.gameObject);
        new_slot.gameObject.SetActive(true);

        ChildAttachData.AttachToParent(item_root, new_slot.transform);
        return new_slot.GetComponent<UI_Booties_Item>();
    }

    UI_Booties_Item MakeNewItemExtra()
    {
        GameObject new_slot = (GameObject) Instantiate(item_source_extra.gameObject);
        new_slot.gameObject.SetActive(true);

        ChildAttachData.AttachToParent(item_root, new_slot.transform);
        return new_slot.GetComponent<UI_Booties_Item>();
    }

    void Start_Item()
    {
        FieldBattleContext battle_info = FieldControl.instance.GetBattleContext();

        //장비 처리
        Util.DestroyAllChildren(item_root.gameObject);
        List<UI_Booties_Item> new_items = new List<UI_Booties_Item>();
        float start_x = 0.0f;


        // Registered slots are cleared before new ones are added, because the old slot objects
        // were just destroyed along with item_root's children.
        UI_BattleResult.instance.ClearBootiesSlot();
        foreach (GameItem g in reward_info.arr_reward_score)
        {
            UI_Booties_Item slot = MakeNewItem();
            slot.Setup(g);

            if (g.GetItemType() == (short)ItemType.RUNE)
            {
                GA_GarriNexEvent.WriteEvent_RootRune(g.GetName());
            }            

            // Each slot is placed at start_x, and start_x then moves left by the slot's scaled
            // width. With width 100 and scale 0.8, slots sit at 0, -80 and -160.
            slot.transform.localPosition = new Vector3(start_x, 0.0f, 0.0f);
            start_x -= slot.width * slot.transform.localScale.x;
            new_items.Add(slot);

            UI_BattleResult.instance.AddBootiesSlot(slot);
        }

        // Currency slots follow the items in the same row, in gold, ruby, friendship order. Each
        // appears only when its amount is above zero, and none is registered as a touch slot.
        if (reward_info.gold_to_score > 0)
        {
            UI_Booties_Item slot = MakeNewItemExtra();
            slot.SetupCoin(reward_info.gold_to_score);
            slot.transform.localPosition = new Vector3(start_x, 0.0f, 0.0f);
            start_x -= slot.width * slot.transform.localScale.x;
            new_items.Add(slot);
        }

        if (reward_info.cash_to_score > 0)
        {
            UI_Booties_Item slot = MakeNewItemExtra();
            slot.SetupRuby(reward_info.cash_to_score);
            slot.transform.localPosition = new Vector3(start_x, 0.0f, 0.0f);
            start_x -= slot.width * slot.transform.localScale.x;
            new_items.Add(slot);
        }

        if (reward_info.friendship_point_to_score > 0)
        {
            UI_Booties_Item slot = MakeNewItemExtra();
            slot.SetupFriendshipPoint(reward_info.friendship_point_to_score);
            slot.transform.localPosition = new Vector3(start_x, 0.0f, 0.0f);
            start_x -= slot.width * slot.transform.localScale.x;
            new_items.Add(slot);
        }

        root_items.gameObject.SetActive(true);
        root_items.FadeIn();

        // The sound plays only if at least one slot was made.
        if (new_items.Count > 0)
        {
            SoundEffectModule.Play(a_item_get);
        }
    }
    
    void Check_NewRank_Item()
    {
        // The rank area is hidden only when there are no rank items and all three best-score
        // currency amounts equal zero.
        if(reward_info.arr_reward_rank.Length == 0)
        {
            if (reward_info.cash_to_best == 0 &&
            reward_info.gold_to_best == 0 &&
            reward_info.friendship_point_to_best == 0)
            {
                new_rank_item_root.gameObject.SetActive(false);
                return;
            }            
        }

        new_rank_item_root.gameObject.SetActive(true);
        

        // The rank title uses the grade for reward_info.score, not best_score.
        RefNewChallengeModeGrade.RefNewChallengeModeGrade_Record grade = RefNewChallengeModeGrade.GetInstance().GetByScore(reward_info.score);

        txt_rank_title.SetText(MultiLangTable.GetString("CHALLENGE_MADE_NEW_RANK", grade.rank.ToString("N0")));

        List<UI_Booties_Item> new_items = new List<UI_Booties_Item>();

        // These slots stay where AttachToParent put them until the switch below moves them.
        foreach (GameItem g in reward_info.arr_reward_rank)
        {
            UI_Booties_Item slot = MakeNewItem();
            slot.Setup(g);
            if (g.GetItemType() == (short)ItemType.RUNE)
            {
                GA_GarriNexEvent.WriteEvent_RootRune(g.GetName());
            }

            new_items.Add(slot);
            UI_BattleResult.instance.AddBootiesSlot(slot);
        }

        if (reward_info.gold_to_best > 0)
        {
            UI_Booties_Item slot = MakeNewItemExtra();
            slot.SetupCoin(reward_info.gold_to_best);
            new_items.Add(slot);
        }

        if (reward_info.cash_to_best > 0)
        {
            UI_Booties_Item slot = MakeNewItemExtra();
            slot.SetupRuby(reward_info.cash_to_best);
            new_items.Add(slot);
        }

        if (reward_info.friendship_point_to_best > 0)
        {
            UI_Booties_Item slot = MakeNewItemExtra();
            slot.SetupFriendshipPoint(reward_info.friendship_point_to_best);
            new_items.Add(slot);
        }

        // One slot goes to anchor 0, two go to anchors 3 and 4, and three go to anchors 0 to 2.
        // Each is reparented to its anchor's parent and takes the anchor's local position. With
        // zero or more than three slots, they stay where they were attached.
        switch (new_items.Count)
        {
            case 1:
                new_items[0].transform.parent = pos_item[0].transform.parent;
                new_items[0].transform.localPosition = pos_item[0].transform.localPosition;
                break;
            case 2:
                new_items[0].transform.parent = pos_item[3].transform.parent;
                new_items[0].transform.localPosition = pos_item[3].transform.localPosition;
                new_items[1].transform.parent = pos_item[4].transform.parent;
                new_items[1].transform.localPosition = pos_item[4].transform.localPosition;
                break;
            case 3:
                new_items[0].transform.parent = pos_item[0].transform.parent;
                new_items[0].transform.localPosition = pos_item[0].transform.localPosition;
                new_items[1].transform.parent = pos_item[1].transform.parent;
                new_items[1].transform.localPosition = pos_item[1].transform.localPosition;
                new_items[2].transform.parent = pos_item[2].transform.parent;
                new_items[2].transform.localPosition = pos_item[2].transform.localPosition;
                break;
        }        
    }

    /// <summary>
    /// Only stores values; nothing is built until Setup. Both item arrays are kept by reference.
    /// </summary>
    public void SetRewardInfo(int score, int best_score, int gold, int cash, int friend_point, int gold_best, int cash_best, int friend_point_best, GameItem[] items_score, GameItem[] items_rank)
    {
        reward_info.score = score;
        reward_info.best_score = best_score;

        reward_info.gold_to_score = gold;
        reward_info.cash_to_score = cash;
        reward_info.friendship_point_to_score = friend_point;
        reward_info.gold_to_best = gold_best;
        reward_info.cash_to_best = cash_best;
        reward_info.friendship_point_to_best = friend_point_best;

        reward_info.arr_reward_rank = items_rank;
        reward_info.arr_reward_score = items_score;
    }



    /// <summary>
    /// Holds one result's rewards. The _to_score amounts fill the score row, and the _to_best
    /// amounts fill the new-rank area.
    /// </summary>
    private class Reward_Info
    {
        public GameItem[] arr_reward_score;
        public GameItem[] arr_reward_rank;

        public int best_score;
        public int score;

        public int gold_to_score;
        public int cash_to_score;
        public int friendship_point_to_score;
        public int gold_to_best;
        public int cash_to_best;
        public int friendship_point_to_best;

    }



}


} // namespace GarriNex.Field
