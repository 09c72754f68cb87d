/*
 * Description panel shown beneath the selected friend item. Setup keeps that item and starts
 * loading the friend's active skills into three deck slots. The select button forwards to the
 * item's OnSelect, and GetHeight returns desc_height, which the list adds to the item's height.
 */
using System.Collections;
using System.Collections.Generic;

using TelteLor.UI;
using GarriNex.SandBox;
using TelteLor.MiniJSON;

namespace GarriNex.MainUI {
	public class UI_Select_Friend_Desc : AlphaFader {
		public ButtonControl btn_select;
        public UI_Select_Skill_Item[] friend_deck;

		public float desc_height;

        UI_Select_Friend_Item selected_item;

        public override void Awake()
		{
			btn_select.SetCallback(gameObject, "OnBtnSelect");
		}
		
		public void Setup(UI_Select_Friend_Item friend_item)
		{
            UnityEngine.Debug.LogWarning("In Setup!");
			selected_item = friend_item;
            StartCoroutine(GetFriendCharacterInfo());
		}

		public void OnFadeEnd(bool is_fade_out)
		{
			if(is_fade_out == false)
			{
			}
		}

		public void OnBtnSelect(ButtonControl b)
		{
			if(btn_select != null)
			{
				selected_item.OnSelect();
			}
		}

		public float GetHeight()
		{
			return desc_height;
		}

        /// <summary>
        /// Slots 0 to 2 are cleared first. On an "ok" reply, a skill id of 0 leaves its slot empty
        /// and moves on, while a default skill is skipped without using a slot; e.g. ids [0, 15, 7]
        /// with 15 a default skill put 7 in slot 1. A guardian then takes slot 2, replacing any
        /// skill there.
        /// </summary>
        IEnumerator GetFriendCharacterInfo()
        {
            for (int i = 0; i < 3; i++)
            {
                friend_deck[i].Init();
            }

            PlayerCharacter friend_pc = selected_item.GetFriendCharacter();
            JsonDic result = new JsonDic();
            yield return GarriNexSandBox.instance.LoadFriendInfoSkillActiveReq(friend_pc.AccountId, friend_pc.AccountType, friend_pc.PcUid, result);
            if(result.GetString("result") == "ok")
            {
                List<int> list_deck_skill = friend_pc.GetSkillSelected().GetSkills();
                int slot_idx = 0;
                foreach(int ref_skill_id in list_deck_skill)
                {
                    if(ref_skill_id == 0)
                    {
                    slot_idx++;
                }
                    else
                    {
                        SkillActive sa = friend_pc.GetSkillActive().FindSkill(ref_skill_id);
                        if(sa.IsDefaultSkill() == true)
                        {
                            continue;
                        }
                    friend_deck[slot_idx].Setup(sa);
                    slot_idx++;
                }
                }
            }

            if (selected_item.pc_guardian != null) { 
                friend_deck[2].Setup((Guardian)selected_item.pc_guardian);
            }
        }
	}
}
