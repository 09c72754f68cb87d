/*
 * Shows coin and cash rewards in one row. A missing coin reward shows as "0", while a missing cash
 * reward hides the cash label. Unlike the single-reward rows, Setup always returns true.
 */
using UnityEngine;

using TelteLor.UI;
using GarriNex.SandBox;

namespace GarriNex.MainUI
{
	public class UI_Quest_RewardCoin_n_Cash : UI_Quest_ItemBase
	{
		public TextLabel coin_value;
		public TextLabel cash_value;
		public MeshSprite icon_coin;
		public MeshSprite icon_cash;
				
		public UI_Quest_RewardCoin_n_Cash()
		{
		}
		
		
		public override bool Setup( RefQuestMain.RefQuestMain_Record ref_quest, QuestMainData quest_data )
		{
			base.Setup( ref_quest, quest_data );
					
			if( ref_quest._reward_coin == null )
			{
				coin_value.SetText( "0" );
			}
			else
			{
				coin_value.SetText( ref_quest._reward_coin.reward_count.ToString("N0") );
			}
			
			if( ref_quest._reward_cash == null )
			{
				// Only the cash label is toggled; icon_cash is left as it is.
				cash_value.gameObject.SetActive( false );
			}
			else
			{
				cash_value.gameObject.SetActive( true );
				cash_value.SetText( ref_quest._reward_cash.reward_count.ToString("N0") );
			}
			
			return true;
		}
		
	}
}
