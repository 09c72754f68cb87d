/*
 * Plain in-battle item option data: a type code, level and value, all set once by the constructor.
 */
using UnityEngine;

namespace GarriNex.SandBox
{
	// バトル中に使うアイテムのオプション　デジモンパワー系
	// 簡易なアイテムデータとして使用

	public class BattleItemOption
	{
		public enum Type { Enchant }

		public int type;
		public int level;
		public int value;
		
		public BattleItemOption(int type, int level, int value)
		{
			this.type = type;
			this.level = level;
			this.value = value;
		}
	}
}
