/*
 * Holds guide entries under string keys, each placed in a tree of up to four category levels.
 * MakeCategoryData runs once after parsing and sorts every entry into one list per depth. It gives
 * each entry a colon-joined id and the id of its parent. GetCategoryData then returns the children
 * of a given parent at a given depth.
 */
using UnityEngine;
using System.Collections.Generic;
using TelteLor.MiniJSON;
using TelteLor;

namespace GarriNex.SandBox
{
	public class RefContentsGuide : RefDataTable
	{
		/// <summary>
		/// Set after the first MakeCategoryData, so later calls leave the depth lists unchanged.
		/// </summary>
		bool init_data = false;

		public Dictionary<string, RefContentsGuide_Record> _table_data = new Dictionary<string, RefContentsGuide_Record>();

		
		public RefContentsGuide()
		{
			
		}

		
		
		public override void StartParse ()
		{
			_table_data.Clear ();
		}
		
		public override RefDataRecord MakeNewRecord (string key)
		{
			RefContentsGuide_Record n = new RefContentsGuide_Record ();
			_table_data.Add (key, n);
			return n;
		}
		
		public static RefContentsGuide GetInstance()
		{
			return (RefContentsGuide)RefData.GetInstance ().GetRefTableData ("ref_contents_guide");
		}



		public List<ContentsGuideData> _category_data_1 = new List<ContentsGuideData>();
		public List<ContentsGuideData> _category_data_2 = new List<ContentsGuideData>();
		public List<ContentsGuideData> _category_data_3 = new List<ContentsGuideData>();
		public List<ContentsGuideData> _category_data_4 = new List<ContentsGuideData>();

		/// <summary>
		/// Links a record to its place in the category tree, with ids such as "2:5" and parents
		/// such as "2".
		/// </summary>
		public class ContentsGuideData
		{
			public string parent_id;
			public string id;
			public int depth;
			public RefContentsGuide_Record ref_guide_data;
		}


		public void MakeCategoryData()
		{
			if (init_data)
				return;

			// Entries are added in the order the dictionary enumerates them, and GetCategoryData
			// keeps that order.
			foreach(KeyValuePair<string, RefContentsGuide_Record> kv in _table_data)
			{
				ContentsGuideData d = new ContentsGuideData();
				d.ref_guide_data = kv.Value;

			
				// The first category field that is zero sets the depth. An entry whose category1
				// is 0 joins no list.
				if(kv.Value.category1 == 0)
				{


				}
				else if(kv.Value.category2 == 0)
				{
					//depth 1
					d.id = kv.Value.category1.ToString();
					// A top-level entry has string.Empty as its parent, so callers must pass "" to
					// GetCategoryData to get the roots.
					d.parent_id = string.Empty;
					_category_data_1.Add(d);

				}
				else if(kv.Value.category3 == 0)
				{
					//depth 2
					d.id = string.Format("{0}:{1}",kv.Value.category1.ToString(),
					                     kv.Value.category2.ToString());
					// For example, categories 2, 5, 0, 0 give depth 2, id "2:5" and parent "2".
					d.parent_id = kv.Value.category1.ToString();
					_category_data_2.Add(d);
				}
				else if(kv.Value.category4 == 0)
				{
					//depth 3
					d.id = string.Format("{0}:{1}:{2}",kv.Value.category1.ToString(),
					                     kv.Value.category2.ToString(),
					                     kv.Value.category3.ToString());
					// For example, categories 2, 5, 3, 0 give id "2:5:3" and parent "2:5".
					d.parent_id = string.Format("{0}:{1}",kv.Value.category1.ToString(),
					                            kv.Value.category2.ToString());
					_category_data_3.Add(d);

				}
				else
				{
					//depth 4
					d.id = string.Format("{0}:{1}:{2}:{3}",kv.Value.category1.ToString(),
					                     kv.Value.category2.ToString(),
					                     kv.Value.category3.ToString(),
					                     kv.Value.category4.ToString());
					// All four categories are nonzero here, so 2, 5, 3, 1 give id "2:5:3:1" and
					// parent "2:5:3".
					d.parent_id = string.Format("{0}:{1}:{2}",kv.Value.category1.ToString(),
					                            kv.Value.category2.ToString(),
					                            kv.Value.category3.ToString());
					_category_data_4.Add(d);

				}
			}

			init_data = true;
		}


		/// <summary>
		/// Returns an empty array for a depth outside 1 to 4, or before MakeCategoryData has filled
		/// the lists.
		/// </summary>
		public ContentsGuideData[] GetCategoryData(int category_depth,string parent_key)
		{
			List<ContentsGuideData> list = new List<ContentsGuideData>();

			List<ContentsGuideData> find_list = null;
			
			switch(category_depth)
			{
			case 1: find_list = _category_data_1; break;
			case 2: find_list = _category_data_2; break;
			case 3: find_list = _category_data_3; break;
			case 4: find_list = _category_data_4; break;
			}

			if(find_list != null)
			{
				foreach(ContentsGuideData cg in find_list)
				{
					// The parent match is an exact ordinal string comparison, so a null parent_key
					// matches no entry.
					if(cg.parent_id == parent_key)
						list.Add (cg);
				}

			}
			
			return list.ToArray ();
		}





		public class RefContentsGuide_Record : RefDataRecord
		{
			public int guide_ref_id;
			public byte ishelp;
			public int category1;
			public int category2;
			public int category3;
			public int category4;
			public string image_path;
			
			public RefContentsGuide_Record()
			{
				
			}
		}
		
		
	}
}
