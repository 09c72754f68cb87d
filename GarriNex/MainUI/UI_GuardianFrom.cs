/*
 * Shows a popup listing where the guardians of a given guardian's evolution group can be obtained.
 * InitSingleton registers the instance, wires both close buttons and hides the panel. Show builds
 * colored text blocks and opens only when at least one source has a name. It raises the input
 * layer on opening, and OnFadeEnd lowers it once the fade-out ends.
 */
using UnityEngine;
using TelteLor;
using TelteLor.UI;
using GarriNex.SandBox;
using System.Collections.Generic;
using GarriNex.Popup;

namespace GarriNex.MainUI
{
	public class UI_GuardianFrom : PopupPanel
	{
		public TextLabel txt_guardian_name;
		public TextLabel txt_desc;
		public ButtonControl btn_close;
		public ButtonControl btn_close2;

		/// <summary>
		/// Set by InitSingleton rather than created on access, so it stays null until that message
		/// has been received.
		/// </summary>
		public static UI_GuardianFrom instance = null;
		void InitSingleton()
		{
		    instance = this;
		    btn_close.SetCallback(gameObject, "OnBtnClose");
			btn_close2.SetCallback(gameObject, "OnBtnClose");
			gameObject.SetActive(false);
		}


		void OnFadeEnd(bool is_fade_out)
		{
		    if (is_fade_out == true)
		    {
		        if (this.gameObject.activeSelf == true)
		        {
		            InputModule.LayerDown();
		        }
		        gameObject.SetActive(false);
		    }
		}


	    public void Show(Guardian g)
		{
			int evolution_group_id = g.GetEvolutionGroupID();
			List<TextLabel.TextBlock> parsed = new    List<TextLabel.TextBlock>();

			List<RefGuardianAcquisition.RefGuardianAcquisition_Record> gaRecordList = RefGuardianAcquisition.GetInstance().Get(evolution_group_id);
			// A group with no acquisition records leaves the popup unchanged and closed.
			if(gaRecordList == null)
			{
				return;
			}

			foreach(RefGuardianAcquisition.RefGuardianAcquisition_Record gaRecord in gaRecordList)
			{					
				string g_name = RefGameText.GetName(gaRecord.type);
				
				if(string.IsNullOrEmpty(g_name) == true)
				{
					continue;
				}
				
				// A newline block goes between names, e.g. three named sources give five blocks.
				if(parsed.Count != 0)
				{
					TextLabel.TextBlock nl = new TextLabel.TextBlock();
					nl.text = "\n";
					parsed.Add(nl);
				}
				
				TextLabel.TextBlock name_block = new TextLabel.TextBlock();
				name_block.color = Color.white;
				name_block.text = g_name;	
				parsed.Add(name_block);
			}

			if(parsed.Count != 0)
			{
				if(this.gameObject.activeSelf == false)
				{
					InputModule.LayerUp();
                    TelteLor.UI.BaseControl.SetInputLayer(transform, TelteLor.InputModule.layer);
					
					this.gameObject.SetActive(true);
					FadeIn();					
				}

				txt_desc.SetTextBlocks(parsed.ToArray());
			}
		
		}
		
	
		public void OnBtnClose(ButtonControl b)
		{
			FadeOut();
		}
	}
}
