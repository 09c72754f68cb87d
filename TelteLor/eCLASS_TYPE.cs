// Character classes as the game numbers them (1 warrior, 2 archer, 3 wizard).
public enum eCLASS_TYPE
{
	CLASS_TYPE_WARRIOR = 1,
	CLASS_TYPE_ARCHER = 2,
	CLASS_TYPE_WIZARD = 3,
	CLASS_TYPE_SUPPORTER = 4,
}
