/*
 * Shows one attribute line in the friend detail panel. A 1-based attribute type picks the icon,
 * colour and localized name, and the value is shown with a plus sign and digit grouping.
 */
using UnityEngine;
using TelteLor.UI;

namespace GarriNex.MainUI
{
	public class UI_Party_Friend_Desc_AttrItem : MonoBehaviour
	{
		/// <summary>
		/// Localization keys for attribute types 1 to 4, indexed by attr_type - 1.
		/// </summary>
		static string[] attr_names = { "INVENTORY_ITEM_INFO_ATTR_TYPE_1", 
			"INVENTORY_ITEM_INFO_ATTR_TYPE_2", 
			"INVENTORY_ITEM_INFO_ATTR_TYPE_3", 
			"INVENTORY_ITEM_INFO_ATTR_TYPE_4" };
		
		/// <summary>
		/// The vertical spacing that NewAttrItem multiplies by the row index.
		/// </summary>
		public float height;
		public MeshSprite icon;
		public TextLabel text;
		public Texture[] icon_texs;
		public Color[] colors;

		// Use this for initialization
		void Start()
		{
		}
		
		// Update is called once per frame
		void Update()
		{
		}

		/// <summary>
		/// In the scene view, marks the row's top with a white line and its bottom, at -height,
		/// with a red one.
		/// </summary>
		void OnDrawGizmos()
		{
			Gizmos.color = Color.white;
			Gizmos.DrawLine(transform.TransformPoint(new Vector3(-10, 0, 0)), transform.TransformPoint(new Vector3(10, 0, 0)));
			
			Gizmos.color = Color.red;
			Gizmos.DrawLine(transform.TransformPoint(new Vector3(-10, -height, 0)), transform.TransformPoint(new Vector3(10, -height, 0)));
		}

		void OnPool_Despawn()
		{
			RenderBase.EndAlphaFading(transform);
		}

		public void Setup(int attr_type, long value)
		{
			// attr_type must be 1 or more and within every array, so type 2 uses index 1 of
			// icon_texs, colors and attr_names.
			icon.SetTexture(icon_texs[attr_type - 1]);
			text.SetColor(colors[attr_type - 1]);

			// With "N0", a value of 12345 becomes "+12,345" in a culture that uses commas.
			text.SetText(MultiLangTable.GetString("INVENTORY_ITEM_INFO_ATTR_ATTACK", "+" + value.ToString("N0"), MultiLangTable.GetString(attr_names[attr_type - 1])));
		}
	}
}
