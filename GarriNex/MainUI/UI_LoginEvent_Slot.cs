/*
 * A slot in the daily login event shows one day's reward. Reset sets the day label, Init fills the
 * icon, count and guardian badges from a reward record, and SetCheck marks the slot as received.
 * SetCheck can also spawn a reward popup. Init stores the record that SetCheck reads, and Reset
 * stores the day that SetCheck compares, so both should run before SetCheck. OnFadeEnd deactivates
 * the slot once a fade-out ends.
 */
using UnityEngine;
using GarriNex.SandBox;

namespace GarriNex.MainUI
{	
     public class UI_LoginEvent_Slot : TelteLor.UI.PopupPanel 
     {
      
		public Transform part_get;
        public TelteLor.UI.MeshSprite reward_icon2;
        public TelteLor.UI.FrameBoard icon_base;

		/// <summary>
		/// Day number set by Reset; SetCheck compares it with UI_LoginEvent.instance.in_count to
		/// pick the one slot that spawns the reward popup.
		/// </summary>
		private int day;
     	public TelteLor.UI.TextLabel text_day;
      	public TelteLor.UI.NumberTextLabel item_count;
      	public TelteLor.UI.NumberTextLabel item_count2;
		public TelteLor.UI.MeshSprite icon_type;
		public TelteLor.UI.MeshSprite icon_star;

		/// <summary>
		/// Null until Init runs; while null, SetCheck hides the count label and spawns no popup.
		/// </summary>
		RefEventDailyLoginReward.RefEventDailyLoginReward_Record login_reward;

		/// <summary>
		/// Only a fade-out deactivates the slot; the end of a fade-in leaves it active.
		/// </summary>
		void OnFadeEnd(bool is_fade_out)
		{
			if( is_fade_out)
			{   
				this.gameObject.SetActive( false );			
			}			
		}
		
		/// <summary>
		/// Hides the received marker and writes the day as text, e.g. d = 3 shows "3".
		/// </summary>
		public void Reset(int d)
		{
			part_get.gameObject.SetActive(false);

			day = d;
			text_day.SetText( day.ToString());
		}

		public void Init(RefEventDailyLoginReward.RefEventDailyLoginReward_Record reward)
		{
			part_get.gameObject.SetActive(false);
        	login_reward = reward;
		
			// The count is shown by default with reward_param2; the guardian case hides it again.
			item_count2.gameObject.SetActive(true);
			item_count2.SetValueNow( login_reward.reward_param2 ); 

			// Both badges start hidden so that none linger from an earlier reward; only guardian
			// and item cases turn them back on.
			icon_type.gameObject.SetActive(false);
			icon_star.gameObject.SetActive(false);		
				
			// Types 10, 20, 30, 40, 60 and 70 map in order to reward_tex indexes 0 to 5, e.g. type
			// 60 uses index 4. Any type not listed leaves the icon texture and scale unchanged.
			switch( login_reward.reward_type )
			{
				case 10:
					reward_icon2.SetTexture(UI_Message.instance.reward_tex[0]);					
					break;
				case 20:
					reward_icon2.SetTexture(UI_Message.instance.reward_tex[1]);					
					break;
				case 30:
					reward_icon2.SetTexture(UI_Message.instance.reward_tex[2]);					
					break;
				case 40:
					reward_icon2.SetTexture(UI_Message.instance.reward_tex[3]);					
					break;
				case 60:
					reward_icon2.SetTexture(UI_Message.instance.reward_tex[4]);					
					break;
				case 70:
					reward_icon2.SetTexture(UI_Message.instance.reward_tex[5]);					
					break;
				// reward_param1 is looked up as a guardian id, which gives the icon, the class
				// frame and the number of stars (its grade).
				case 90:
				{
					RefGuardian.RefGuardian_Record ref_guardian; 				

					ref_guardian = RefGuardian.GetGuardian(login_reward.reward_param1);
					reward_icon2.SetTexture(ref_guardian.icon, TelteLor.Scene.AssetType.etc);	

					icon_type.gameObject.SetActive(true);
					icon_type.SetTexture(Guardian.GetGuardianTypeFrame((int)ref_guardian.type), TelteLor.Scene.AssetType.etc);

					icon_star.gameObject.SetActive(true);	
					icon_star.SetRepeatCount( ref_guardian.grade );

					item_count2.gameObject.SetActive(false);					
					break;
				}
				// reward_param1 is an item id; if the lookup returns null, the error is logged and
				// the icon keeps its previous texture.
				case 50:
				{
					RefItems.RefItems_Record item = RefItems.GetRefItem(login_reward.reward_param1);
					item_count2.SetValueNow( login_reward.reward_param2 ); 
					if( item == null )
					{
						Debug.LogError("Load Reward Fail !! ( Day : " + login_reward.days_to_reward.ToString() + " ) Item Ref ID : (" + login_reward.reward_param1.ToString() + ")");								
						break;
					}

					Vector3 ori_scale = new Vector3(0.2735176f, 0.2735176f, 0.2735176f);

					reward_icon2.SetTexture(item.item_icon, TelteLor.Scene.AssetType.etc );
					ori_scale.Set(0.3049277f, 0.3049277f, 0.3049277f);
					reward_icon2.transform.localScale = ori_scale;

					// For summon stones and jewelry grid items, the count label's text is replaced
					// with a star-range grade string, and Japanese uses its own text key.
					if(item.type == StaticDataType.ItemType.GUARDIAN_SUMMON_STONE_COMMON || item.type == StaticDataType.ItemType.GUARDIAN_SUMMON_STONE_TK || item.type == StaticDataType.ItemType.GUARDIAN_SUMMON_STONE_SP || item.type == StaticDataType.ItemType.JEWELRY_GRID_SUMMON || item.type == StaticDataType.ItemType.JEWELRY_GRID)
					{
						item_count2.gameObject.SetActive( true );
						
						TelteLor.UI.TextLabel label = item_count2.GetComponent< TelteLor.UI.TextLabel >();
						if( TelteLor.UI.MultiLangTable.GetCurLanguage() == TelteLor.UI.MultiLangType.JAPANESE )
						{		
							label.SetText(GameItem.GetGuardianStoneGrade(item.ref_id, "GUARDIAN_GRADE_INFO_STAR_RANGE2"));	
							
							label = item_count2.GetComponent< TelteLor.UI.TextLabel >();
							label.SetText(GameItem.GetGuardianStoneGrade(item.ref_id, "GUARDIAN_GRADE_INFO_STAR_RANGE2"));	
						}
						else
						{
							label.SetText(GameItem.GetGuardianStoneGrade(item.ref_id, "GUARDIAN_GRADE_INFO_STAR_RANGE"));	
							
							label = item_count2.GetComponent< TelteLor.UI.TextLabel >();
							label.SetText(GameItem.GetGuardianStoneGrade(item.ref_id, "GUARDIAN_GRADE_INFO_STAR_RANGE"));	
						}
						

					}
					else if(item.type == StaticDataType.ItemType.GUARDIAN_PIECE)
					{
						icon_type.gameObject.SetActive(true);
						icon_type.SetTexture(Guardian.GetGuardianTypeFrame(item.available_class), TelteLor.Scene.AssetType.etc);		
						icon_star.gameObject.SetActive(true);
						icon_star.SetRepeatCount( (int)item.grade );
					}
					else if(item.type == 16 || item.type == 30)
					{
						string classStr = Guardian.GetGuardianTypeFrame(item.available_class);
						if(!string.IsNullOrEmpty(classStr))
                        {
							icon_type.gameObject.SetActive(true);
							icon_type.SetTexture(classStr, TelteLor.Scene.AssetType.etc);	
						}
					}
					break;

				}
				// Types 100, 110 and 120 only rescale the icon; they set no texture.
				case 100:
				{
					Vector3 scale = new Vector3(0.3441963f, 0.3441963f, 0.3441963f); 
					reward_icon2.transform.localScale = scale; 
				}
				break;

				case 110:
				{
					Vector3 scale = new Vector3(0.3441963f, 0.3441963f, 0.3441963f); 
					reward_icon2.transform.localScale = scale; 
				}
				break;

				case 120:
				{
					Vector3 scale = new Vector3(0.3441963f, 0.3441963f, 0.3441963f); 
					reward_icon2.transform.localScale = scale; 
				}
				break;
			}


		}

		/// <summary>
		/// Always shows the received marker. A popup is spawned only when neither bymenu nor
		/// check_only is set and this slot's day equals the event's in_count.
		/// </summary>
		public void SetCheck( bool bymenu, bool check_only )
		{			
			part_get.gameObject.SetActive(true);

			if( this.login_reward != null )
			{
				item_count2.gameObject.SetActive(true);
				if( check_only == false && UI_LoginEvent.instance.in_count == day && bymenu == false)
				{
					// Item rewards pass the item's icon name; other rewards pass the texture Init
					// already put on reward_icon2.
					if(login_reward.reward_type == 50)
					{
						RefItems.RefItems_Record item = RefItems.GetRefItem(login_reward.reward_param1);
						GarriNex.Popup.UI_Popup_RewardItem.Spawn_LoginEventReward(null, item.item_icon, login_reward.reward_param2);
					}
					else
					{	
						GarriNex.Popup.UI_Popup_RewardItem.Spawn_LoginEventReward(reward_icon2.texture, string.Empty, login_reward.reward_param2);
					}
				}
			}
			else
			{
				item_count2.gameObject.SetActive(false);
			}

		}		
     }
	 
}
