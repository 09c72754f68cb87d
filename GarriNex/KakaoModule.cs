/// <summary>
/// Three enums name Kakao request actions, message kinds and view screens. Unknown is 0 in the
/// first two, so an unset value reads as Unknown.
/// </summary>
public enum KakaoAction
{
	Unknown = 0,
	Init,
	Authorized,
	Login,
	LoginWebview,
	LocalUser,
	Friends,
	SendMessage,
	SendImageMessage,
	SendInviteImageMessage,
	PostToKakaoStory,
	GetExecuteUrl,
	Logout,
	Unregister,
	Token,
	ShowAlertMessage,
	LoadGameInfo,
	LoadGameUserInfo,
	UpdateUser,
	UseHeart,
	UpdateResult,
	UpdateMultipleResults,
	LoadLeaderboard,
	BlockMessage,
	SendGameMessage,
	SendInviteGameMessage,
	LoadGameFriends,
	LoadGameMessages,
	AcceptGameMessage,
	AcceptAllGameMessages,
	DeleteUser,
}

public enum KakaoMessageType
{
	Unknown = 0,
	Message,
	ImageMessage,
	GameMessage,
}

/// <summary>
/// Here Login is 0, so an unset view value reads as Login.
/// </summary>
public enum KakaoViewType
{
	Login = 0,
	Main,
	Friends,
	Leaderboard,
	Messages,
	GameFriends,
}
