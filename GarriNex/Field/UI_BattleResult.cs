/*
 * Shared battle-result popup that picks its normal, challenge or PVP sub-panel from the field's
 * battle mode, binds the matching back button and fades in. Before a normal or event result, it
 * may raise guardian tutorial events based on the deck guardians' levels. It also keeps reward
 * slots registered by the sub-panels. On each Update it matches touches against those slots'
 * colliders, shows an item description at a pressed slot and hides it on release.
 */
using UnityEngine;
using System.Collections.Generic;
using TelteLor;
using TelteLor.Scene;
using TelteLor.UI;
using GarriNex.MainUI;
using TelteLor.Audio;
using GarriNex.SandBox;
using GarriNex.Effect;


namespace GarriNex.Field
{
public class UI_BattleResult : PopupPanel
{
    public static UI_BattleResult instance = null;

    public UI_BattleResult_Normal result_normal;
    public UI_BattleResult_Raid result_raid;
    public UI_BattleResult_Challenge result_challenge;
    public UI_BattleResult_PVP result_pvp;


    public Transform root_desc;
    public UI_ItemGrid_Desc_Base[] descs;
    /// <summary>
    /// Filled by sub-panels through AddBootiesSlot after ClearBootiesSlot; FindSlot searches it by
    /// collider.
    /// </summary>
    private List<UI_Booties_Item> list_booties_slot = new List<UI_Booties_Item>();
    /// <summary>
    /// Set on each touch-down that hits a collider; it is null when that collider belongs to no
    /// registered slot.
    /// </summary>
    private UI_Booties_Item down_slot = null;
    /// <summary>
    /// Last description opened; it is hidden on touch-up.
    /// </summary>
    private UI_ItemGrid_Desc_Base cur_desc = null;


    public int event_ref_id = 0;


    public enum ResultType
    {
        Normal,
        Raid,
        Challenge,
        PVP
    }



    /// <summary>
    /// Registers the instance and starts hidden; the panel appears only through Show.
    /// </summary>
    private void InitSingleton()
    {
        instance = this;
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Touch input is handled after the base update on each frame the panel is active.
    /// </summary>
    public override void Update()
    {
        base.Update();

        ProcessInput();
    }

    public void OnDestroy()
    {
        UI_BattleResult.instance = null;
    }


    public void SetNewEventShop(int event_id)
    {
        event_ref_id = event_id;
    }


    /// <summary>
    /// synced_back_button belongs to the base panel. Normal, Event and Raid use the normal panel's
    /// town button, PVP uses the pub button, and Challenge uses the challenge panel's town button.
    /// Any other mode leaves it unchanged.
    /// </summary>
    public void SetupResultBackButton(GarriNex.SandBox.FieldBattleMode current_mode)
    {
        switch (current_mode)
        {
            case FieldBattleMode.Normal:
            case FieldBattleMode.Event:
                synced_back_button = result_normal.btn_town;
                break;
            case FieldBattleMode.PVP:
                synced_back_button = result_pvp.btn_pub;
                break;
            case FieldBattleMode.Raid:
                synced_back_button = result_normal.btn_town;
                break;
            case FieldBattleMode.Challenge:
                synced_back_button = result_challenge.btn_town;
                break;
        }
    }

    public void Show(int intruded)
    {
        // The battle environment panel is hidden first, so the two are not shown together.
        UI_SelectBattleEnv.instance.Hide();

        switch (FieldControl.instance.GetBattleMode())
        {
            case FieldBattleMode.Normal:
            case FieldBattleMode.Event:
                // Guardian checks run only while the evolve or exceed event is still incomplete.
                if (UserGameFunction.instance.IsComplete(UserGameFunction.EventID.Guardian_CanEvolve) == false ||
                    UserGameFunction.instance.IsComplete(UserGameFunction.EventID.Guardian_CanExeed) == false)
                {
                    FieldBattleContext battle_info = FieldControl.instance.GetBattleContext();
                    Guardian[] guardians = UserGuardianSlot.instance.GetListFromDeck(FieldControl.instance.GetMainPC().char_data.GetGuardians());

                    List<Guardian> max_level_guardians = new List<Guardian>();
                    foreach (Guardian g in guardians)
                    {
                        if (g == null)
                        {
                            continue;
                        }

                        // A guardian qualifies when this battle changed its level and the new
                        // level equals its max, for example level 29 to 30 with a max of 30.
                        BattleResult result = battle_info.GetGuardianBattleResult(g.GuardianUid);
                        if (result.level_old != result.level_new && result.level_new == g.MaxLevel)
                        {
                            max_level_guardians.Add(g);
                        }
                    }

                    foreach (Guardian g in guardians)
                    {
                        if (g == null)
                        {
                            continue;
                        }

                        // Raises guardian event 3 once if any deck guardian below LEGEND grade is
                        // at max level; the break stops after the first match.
                        if (g.GetGrade() < StaticDataType.Guardian.GuardianGrade.LEGEND && g.Level == g.MaxLevel)
                        {
                            UserGameFunction.instance.RizeEventGuardian(3);
                            break;
                        }                        
                    }

                    foreach (Guardian g in guardians)
                    {
                        if (g == null)
                        {
                            continue;
                        }

                        // Event 4 is raised once in the same way for a LEGEND guardian at max
                        // level.
                        if (g.GetGrade() == StaticDataType.Guardian.GuardianGrade.LEGEND && g.Level == g.MaxLevel)
                        {
                            UserGameFunction.instance.RizeEventGuardian(4);
                            break;
                        }
                    }
                }

                // Exactly one sub-panel ends up active, and result_raid stays hidden in every
                // mode.
                result_raid.gameObject.SetActive(false);
                result_challenge.gameObject.SetActive(false);
                result_normal.gameObject.SetActive(true);
                result_pvp.gameObject.SetActive(false);
                result_normal.Setup(intruded);
                break;
            // Raid results use the Normal panel, and the back button comes from result_normal.
            case FieldBattleMode.Raid:
                result_raid.gameObject.SetActive(false);
                result_challenge.gameObject.SetActive(false);
                result_normal.gameObject.SetActive(true);
                result_pvp.gameObject.SetActive(false);
                result_normal.Setup(intruded);
                break;
            case FieldBattleMode.Challenge:
                result_raid.gameObject.SetActive(false);
                result_challenge.gameObject.SetActive(true);
                result_normal.gameObject.SetActive(false);
                result_pvp.gameObject.SetActive(false);
                result_challenge.Setup();
                break;
            case FieldBattleMode.PVP:
                result_raid.gameObject.SetActive(false);
                result_challenge.gameObject.SetActive(false);
                result_normal.gameObject.SetActive(false);
                result_pvp.gameObject.SetActive(true);
                result_pvp.Setup();
                break;
        }

        // The back button is bound after the sub-panel's Setup, using the same battle mode.
        SetupResultBackButton(FieldControl.instance.GetBattleMode());

        gameObject.SetActive(true);

        this.FadeIn();
    }

    public void Hide()
    {
        this.FadeOut();
    }

    /// <summary>
    /// Runs when a fade finishes. Only a fade-out deactivates the object, so after Hide the panel
    /// stays visible until the fade ends.
    /// </summary>
    void OnFadeEnd(bool is_fade_out)
    {
        if (is_fade_out) gameObject.SetActive(false);
    }

    public void ClearBootiesSlot()
    {
        list_booties_slot.Clear();
    }

    public void AddBootiesSlot(UI_Booties_Item slot)
    {
        list_booties_slot.Add(slot);
    }

    /// <summary>
    /// Linear search by collider reference; returns null when no registered slot owns the collider.
    /// </summary>
    UI_Booties_Item FindSlot(Collider col)
    {
        foreach (UI_Booties_Item slot in list_booties_slot)
        {
            if (slot.col == col)
            {
                return slot;
            }
        }

        return null;
    }

    void ProcessInput()
    {
        TouchData finger1_down = InputModule.SingleTouchDown();
        if (finger1_down != null)
        {
            Collider hit = InputModule.HitCollider(finger1_down.pos);
            if (hit != null)
            {
                down_slot = FindSlot(hit);
                if (down_slot != null)
                {
                    // Only a slot holding an item opens a description. GetDescType indexes descs
                    // directly, so it must be within the array. The panel is filled from the
                    // slot's UI_ItemSlot and moved to the slot's world position.
                    GameItem g = down_slot.GetItem();
                    if (g != null)
                    {
                        descs[g.GetDescType()].gameObject.SetActive(true);

                        UI_ItemSlot item_data = down_slot.gameObject.GetComponent<UI_ItemSlot>();
                        item_data.SetupOnlyGameData(g);
                        descs[g.GetDescType()].Setup(item_data);
                        cur_desc = descs[g.GetDescType()];

                        Vector3 desc_pos;
                        desc_pos = new Vector3();
                        desc_pos.Set(down_slot.transform.position.x, down_slot.transform.position.y, down_slot.transform.position.z);

                        root_desc.transform.position = desc_pos;
                    }
                }
            }
        }

        TouchData finger1_up = InputModule.SingleTouchUp();
        if (finger1_up != null)
        {
            Collider hit = InputModule.HitCollider(finger1_up.pos);

            // The open description is hidden whenever a slot was pressed, wherever the finger
            // lifts.
            if (down_slot != null)
            {
                if (hit != null && down_slot.col == hit)
                {

                }

                if (cur_desc != null)
                {
                    cur_desc.gameObject.SetActive(false);
                }
            }
        }
    }



}


} // namespace GarriNex.Field
