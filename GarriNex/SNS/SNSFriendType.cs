/*
 * Names social friend sources: Kakao is 0 and Facebook is 1.
 */
namespace GarriNex.SNS
{
	public enum SNSFriendType : int
	{
		Kakao		= 0,
		Facebook,
	}
}
