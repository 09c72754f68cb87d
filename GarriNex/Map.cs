using GarriNex.SandBox;

namespace GarriNex
{
	public class Map
	{
		// RefMap map_type values (2 and 3 are normal stages); int constants for switch labels.
		public static class MapTypeEnum
		{
			public const int FieldMap = 2;
			public const int FieldMapEpic = 3;
			public const int Special_Acid = 4;
			public const int Special_Windy = 5;
			public const int Special_Dark = 6;
			public const int SpecialMap = 7;
			public const int ChallengeMap = (int)RefMap.Type.Challenge;
		}
	}
}
