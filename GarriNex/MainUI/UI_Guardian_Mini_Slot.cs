/*
 * Compact guardian slot showing a board, icon, type frame and repeat-count star. Setup rebuilds
 * the visuals only when no guardian is held or the RefId differs, and OnPool_Despawn clears the
 * held guardian so the next Setup after despawning rebuilds.
 */
using UnityEngine;
using GarriNex.SandBox;
using TelteLor.UI;
using TelteLor.Scene;

namespace GarriNex.MainUI
{
	public class UI_Guardian_Mini_Slot : MonoBehaviour {

		public MeshSprite board;
		public MeshSprite icon;
		public MeshSprite type_frame;
		public MeshSprite single_star;
		public bool discard_icon = false;

		private Guardian guardian = null;
		int revision_id = 0;
		private RefGuardian.RefGuardian_Record ref_guardian = null;

		/// <summary>
		/// The star stays hidden until a Setup finds a reference record.
		/// </summary>
		void Awake()
		{
			if(single_star != null)
				single_star.gameObject.SetActive(false);
		}
		
		void Start()
		{

		}

		void Update()
		{
			if(guardian != null && revision_id != guardian.revision)
			{
				revision_id = guardian.revision;
			}
		}

		public void OnPool_Despawn()
		{
			gameObject.SetActive(true);

			if(icon != null && discard_icon)
			{
				icon.DiscardTexture();
			}

			guardian = null;
		}

		public void Setup(Guardian g)
		{
			// A guardian with the same RefId but a new grade keeps the old star count, because
			// nothing inside this block runs for it.
			if(guardian == null || guardian.RefId != g.RefId) 
			{
				guardian = g;

				icon.gameObject.SetActive(true);
				if(type_frame != null)
					type_frame.gameObject.SetActive(true);

				ref_guardian = RefGuardian.GetInstance()._table_data[guardian.RefId];

				if (ref_guardian != null)
				{
					board.SetTexture(GameItem.GetGradeTexture_Board(1));
					if(single_star != null)
					{
						single_star.gameObject.SetActive(true);
						single_star.SetRepeatCount( g.GetGrade() );
					}
					icon.SetTexture(ref_guardian.icon);

					if(type_frame != null) {
						type_frame.SetTexture( Guardian.GetGuardianTypeFrame(g.GetGuardianType()) );
					}
				}
			}
		}

		public Guardian GetGuardian()
		{
			return guardian;
		}
	}
}
