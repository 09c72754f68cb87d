// Stand-in for the HSP SDK's HSPCore, HSPServiceProperties and HSPConfiguration: login answers a guest account.
using System;

public class HSPCore
{
	public enum HSPLoginType { UNKNOWN, GUEST, IDP_GUEST, IDP_KAKAO, IDP_FACEBOOK, HSPLoginTypeFacebook = IDP_FACEBOOK, iOSGameCenter }
	public enum HSPOAuthProviderType { NONE, FACEBOOK }
	public enum HSPMappingType { ORIGINAL }
	public enum HSPState { OFFLINE_STATE, ONLINE_STATE }

	public interface HSPLoginCB { void OnLogin(HSPResult result, bool isPlayable); }
	public interface HSPLogoutCB { void OnLogout(HSPResult result); }
	public interface HSPWithdrawAccountCB { void OnAccountWithdraw(HSPResult result); }
	public interface HSPReMappingAndMemberNoCB { void OnIdpIDMap(HSPResult result, long prevMemberNo); }
	public interface HSPSuspendCB { void OnSuspend(HSPResult result); }

	// Settings a test may change: the guest account's member no, a login failure, the Facebook mapping answer.
	public static long guestMemberNo = 1;
	public static HSPResult loginResult;
	public static HSPResult mappingResult = new HSPResult(-1);
	public static long mappedMemberNo;

	private static HSPCore instance;
	private long memberNo;
	private HSPLoginType loginType = HSPLoginType.UNKNOWN;
	private HSPState state = HSPState.OFFLINE_STATE;
	private HSPServiceProperties serviceProperties = new HSPServiceProperties();

	public static void CreateInstance(int gameNo, string gameID, string gameVersion)
	{
		instance = new HSPCore();
	}

	public static HSPCore GetInstance()
	{
		if (instance == null)
			instance = new HSPCore();
		return instance;
	}

	/// <summary>
	/// The provider type is ignored, and this call signs in the same guest account as Login(bool),
	/// where the SDK signs in through the named provider.
	/// </summary>
	public void Login(HSPOAuthProviderType type, HSPLoginCB cb)
	{
		Login(true, cb);
	}

	public void Login(bool bManual, HSPLoginCB cb)
	{
		if (loginResult != null && !loginResult.IsSuccess())
		{
			cb.OnLogin(loginResult, false);
			return;
		}
		memberNo = guestMemberNo;
		loginType = HSPLoginType.GUEST;
		state = HSPState.ONLINE_STATE;
		cb.OnLogin(new HSPResult(0), true);
	}

	public void Logout(HSPLogoutCB cb)
	{
		SignOut();
		cb.OnLogout(new HSPResult(0));
	}

	public void WithdrawAccount(HSPWithdrawAccountCB cb)
	{
		SignOut();
		cb.OnAccountWithdraw(new HSPResult(0));
	}

	private void SignOut()
	{
		memberNo = 0;
		loginType = HSPLoginType.UNKNOWN;
		state = HSPState.OFFLINE_STATE;
	}

	public void RequestMappingToAccount(HSPMappingType type, bool force, HSPReMappingAndMemberNoCB cb)
	{
		if (!force && !mappingResult.IsSuccess())
		{
			cb.OnIdpIDMap(mappingResult, mappedMemberNo);
			return;
		}
		loginType = HSPLoginType.IDP_FACEBOOK;
		cb.OnIdpIDMap(new HSPResult(0), 0);
	}

	public long GetMemberNo()
	{
		return memberNo;
	}

	public string GetOAuthAccessToken()
	{
		// This stub always gives an empty token, while the SDK gives the signed-in account's OAuth
		// token.
		return string.Empty;
	}

	public HSPState GetState()
	{
		return state;
	}

	public HSPLoginType GetLoginType()
	{
		return loginType;
	}

	public HSPServiceProperties GetServiceProperties()
	{
		return serviceProperties;
	}
}

public class HSPServiceProperties
{
	public enum HSPServerName { ZGameWebAPI }

	public string GetServerAddress(HSPServerName name)
	{
		string addr = Environment.GetEnvironmentVariable("GARRINEX_SERVER");
		return string.IsNullOrEmpty(addr) ? "127.0.0.1:10080" : addr;
	}
}

public class HSPConfiguration
{
	public static bool realLaunchingZone;
	private static HSPConfiguration instance = new HSPConfiguration();

	public static HSPConfiguration GetInstance()
	{
		return instance;
	}

	public bool IsRealLaunchingZone()
	{
		return realLaunchingZone;
	}
}
