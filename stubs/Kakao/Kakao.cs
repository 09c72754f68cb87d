// Stand-in for the Kakao native extension (KakaoNativeExtension, KakaoFriends, KakaoLocalUser, KakaoStringKey): friends and local user are what a test puts here.
using System;
using System.Collections.Generic;

public class KakaoNativeExtension
{
	private static KakaoNativeExtension instance = new KakaoNativeExtension();

	public static KakaoNativeExtension Instance
	{
		get { return instance; }
	}

	public void Init(string accessToken, string refreshToken, Action onComplete, Action<string, string> onTokens)
	{
		onComplete();
	}

	public void updateTokenCache(string accessToken, string refreshToken)
	{
	}

	public void Friends(Action onComplete, Action<string, string> onError)
	{
		onComplete();
	}

	public void LocalUser(Action onComplete, Action<string, string> onError)
	{
		onComplete();
	}

	public void SendImageMessage(string templateId, string receiverId, string imagePath, string executeUrl, Dictionary<string, string> metaInfo, Action onComplete, Action<string, string> onError)
	{
		Send(receiverId, onComplete, onError);
	}

	public void SendInviteImageMessage(string templateId, string receiverId, string imagePath, Dictionary<string, string> metaInfo, Action onComplete, Action<string, string> onError)
	{
		Send(receiverId, onComplete, onError);
	}

	// A message reaches a listed friend who does not block messages; anything else is an error.
	private static void Send(string receiverId, Action onComplete, Action<string, string> onError)
	{
		List<KakaoFriends.Friend> all = new List<KakaoFriends.Friend>(KakaoFriends.Instance.friends);
		all.AddRange(KakaoFriends.Instance.appFriends);
		foreach (KakaoFriends.Friend f in all)
		{
			if (f.userid != receiverId)
				continue;
			if (f.messageBlocked)
				onError("-17", "Invite message blocked");
			else
				onComplete();
			return;
		}
		onError("-1", "no such friend");
	}
}

public class KakaoFriends
{
	public class Friend
	{
		public string userid;
		public string nickname;
		public string profileImageUrl;
		public string profileImageFilePath;
		public bool messageBlocked;
	}

	public static readonly KakaoFriends Instance = new KakaoFriends();

	public List<Friend> friends = new List<Friend>();
	public List<Friend> appFriends = new List<Friend>();
}

public class KakaoLocalUser
{
	public static readonly KakaoLocalUser Instance = new KakaoLocalUser();

	public string userId = string.Empty;
	public string nickName = string.Empty;
	public string profileImageUrl = string.Empty;
	public bool messageBlocked;
}

public static class KakaoStringKey
{
	public const string access_token = "access_token";
	public const string refresh_token = "refresh_token";
}
