namespace GarriNex
{
	/// <summary>
	/// Project constants. _data_encrypt_key is the key of the protocol and data file encoding
	/// (EncryptUtil), shared by the client and the game server stand-in.
	/// </summary>
	public class GarriNexConst
	{
		static readonly GarriNexConst instance = new GarriNexConst();

		public readonly string _data_encrypt_key = "GarriNex.SandBox.DataKey.01";

		public static GarriNexConst GetInstance()
		{
			return instance;
		}
	}
}
