/*
 * Describes guardian pieces and similar crafting stones: name, quality and grade stars, plus a
 * description with the required count filled in. Setup reads the piece's making-material record
 * for its required count and shows its grade as stars. RefreshDesc takes the required count from
 * the soul-stone or evolving-material making table, depending on item type. It then formats that
 * count into the item's description text.
 */
using UnityEngine;
using TelteLor;
using TelteLor.Scene;
using TelteLor.UI;
using GarriNex.SandBox;

namespace GarriNex.MainUI
{
	public class UI_Guardian_Desc_GuardianPiece : UI_Guardian_DescBase
	{
		public UI_Guardian_Item mat_slot;
		public UI_Guardian_Item ret_slot;
		public MeshSprite ms_star;
		public UI_GuardianBoxV2.StateButton btn_combine;
        public UI_GuardianBoxV2.StateButton btn_sell;

        public UI_GuardianBoxV2.StateButton btn_mat_combine;
        
		/// <summary>
		/// Required count from the making-material record; set only when Setup meets a
		/// GUARDIAN_PIECE.
		/// </summary>
		private int need_count = 0;
		private int have_count = 0;

        /// <summary>
        /// Records the board's starting size so RefreshBoardSize grows from it.
        /// </summary>
        private void Awake()
        {
            org_board_size.x = board.size.x;
            org_board_size.y = board.size.y;
        }

        public override void Setup()
		{
            base.Setup();

            GameItem stone = desc_target_slot.GetGuardianStone();
            // Only GUARDIAN_PIECE is handled; other item types leave need_count and the stars as
            // they were.
            switch (stone.GetItemType())
            {
                case StaticDataType.ItemType.GUARDIAN_PIECE:
                    {
                        RefGuardianMakingEvolvingMaterial.RefGuardianMakingEvolvingMaterial_Record mat_rec = RefGuardianMakingEvolvingMaterial.GetInstance().Get(stone.RefId);
                        need_count = mat_rec.require_count;
                        if (ms_star != null)
                        {
                            ms_star.gameObject.SetActive(true);
                            ms_star.SetRepeatCount(stone.GetGrade());
                        }
                    }
                    break;
            }
		}

		public override void RefreshDesc()
		{
			// 아이템 개수 세기
			GameItem stone = desc_target_slot.GetGuardianStone();
			if (stone != null)
			{
                short type = stone.GetItemType();

                // Shown when the item type matches neither case or its record lookup returns null.
                string count_string = "unknown";

                switch (type)
                {
                    // Item type 30 takes its required count from the soul-stone making table.
                    case 30:
                        {
                            RefGuardianMakingSoulStone.RefGuardianMakingSoulStone_Record rec = RefGuardianMakingSoulStone.GetInstance().Get(stone.RefId);
                            if (rec != null)
                            {
                                count_string = rec.require_count.ToString();
                            }
                        }
                        break;
                    case StaticDataType.ItemType.GUARDIAN_PIECE:
                        {
                            RefGuardianMakingEvolvingMaterial.RefGuardianMakingEvolvingMaterial_Record rec = RefGuardianMakingEvolvingMaterial.GetInstance().Get(stone.RefId);
                            if (rec != null)
                            {
                                count_string = rec.require_count.ToString();
                            }
                        }
                        break;
                }


                // The description for the item's RefId is used as a format string, with the count
                // as {0}. A text "Collect {0}" with a required count of 50 reads "Collect 50".
                txt_desc.SetText(string.Format(RefGameText.GetDesc(stone.RefId), count_string));
            }
		}
        
        /// <summary>
        /// Returns the player character from the main-scene controller if present, then from the
        /// field controller, otherwise null.
        /// </summary>
        private PlayerCharacter GetPCData()
        {
            if (MainControl.instance != null)
            {
                return MainControl.instance.GetCharModel().char_data;
            }
            else if (GarriNex.Field.FieldControl.instance != null)
            {
                return GarriNex.Field.FieldControl.instance.GetMainPC().char_data;
            }

            return null;
        }   
    }
}
