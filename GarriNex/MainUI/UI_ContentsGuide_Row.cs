/*
 * A scroll row for one guide category node, holding its guide data, its depth (1 at top level),
 * its parent row and its child rows. Together the rows form the tree that UI_ContentsGuide
 * flattens into its list. Children are created from RefContentsGuide data by AttachChildRow and
 * dropped by ClearChildRow. While the description panel is attached, target_height adds the
 * panel's height to item_height.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using TelteLor.UI;
using GarriNex.SandBox;
using TelteLor.Scene;

namespace GarriNex.MainUI
{
	public class UI_ContentsGuide_Row : ScrollBoardItem
	{//{{{
		public float item_height;
		public TextLabel sub_title;
		public TextLabel item_count;
		public ThreeDivFrame select;

		private int category_depth;
		private RefContentsGuide.ContentsGuideData ref_guide_data;

		public List<UI_ContentsGuide_Row> list_child_row = new List<UI_ContentsGuide_Row>();
		public UI_ContentsGuide_Row parent_row;
		public Vector3 ref_desc_local_pos;

		void OnPool_Despawn()
		{//{{{
			// Resets the height so that a row reused from the pool does not keep the extra height
			// of an attached description.
			target_height = item_height;
			RenderBase.EndAlphaFading(transform);
		}//}}}

		public void AttachDesc(UI_ContentsGuide_Desc desc)
		{//{{{
			target_height = item_height + desc.GetHeight();
			desc.gameObject.SetActive(true);

			ChildAttachData.AttachToParent(transform, desc.transform);
		}//}}}

		public void DetachDesc()
		{//{{{
			target_height = item_height;
		}//}}}

		public void Setup(RefContentsGuide.ContentsGuideData rcgd, int depth)
		{//{{{
			ref_guide_data = rcgd;
			category_depth = depth;
			sub_title.SetText(RefGameText.GetName(rcgd.ref_guide_data.guide_ref_id));
			item_count.gameObject.SetActive(false);
		}//}}}

		public void AttachChildRow()
		{//{{{
			// Children are built only when the list is empty, so repeated calls add no duplicates.
			// They are looked up at depth+1 by this row's id. Their parent_row link is what the
			// scroll-to-root loops in UI_ContentsGuide follow.
			if (list_child_row.Count == 0)
			{
				RefContentsGuide.ContentsGuideData[] category_list = RefContentsGuide.GetInstance().GetCategoryData(category_depth + 1, ref_guide_data.id);
				foreach (RefContentsGuide.ContentsGuideData category in category_list)
				{
					UI_ContentsGuide_Row category_row = UI_ContentsGuide.instance.MakeRow(category_depth + 1);
					category_row.Setup(category, category_depth + 1);
					category_row.parent_row = this;
					list_child_row.Add(category_row);
				}
				list_child_row.Sort(new UI_ContentsGuide.ComparerItemByRefId());
			}
		}//}}}

		/// <summary>
		/// Only empties the lists, recursively. Despawning the row objects is done by
		/// UI_ContentsGuide's RemoveChildItems and RemoveAllItems.
		/// </summary>
		public void ClearChildRow()
		{//{{{
			foreach (UI_ContentsGuide_Row row in list_child_row)
			{
				row.ClearChildRow();
			}
			list_child_row.Clear();
		}//}}}

		public override void OnSelected()
		{//{{{
			base.OnSelected();
			select.gameObject.SetActive(true);
		}//}}}

		public override void OnDeselected()
		{//{{{
			base.OnDeselected();
			select.gameObject.SetActive(false);
		}//}}}

		public RefContentsGuide.ContentsGuideData GetRefData() { return ref_guide_data; }
	}//}}}
}
