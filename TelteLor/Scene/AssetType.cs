namespace TelteLor.Scene
{
	// Asset bundle groups, in the order of AssetManager.is_divided / is_dynamic.
	public enum AssetType
	{
		lobby,
		guardian,
		monster,
		vehicle,
		eternal_crystal,
		knight_field,
		char_warrior,
		char_archer,
		char_wizard,
		scene,
		etc,
		music,
	}
}
