// Stand-in for the HSP SDK's HSPKakao, HSPSocial, HSPFacebook, HSPCGP and HSPUtil: each call answers its callback at once.
using System.Collections.Generic;

public static class HSPKakao
{
	public interface HSPQueryKakaoIDsCB { void OnKakaoIDsReceive(Dictionary<long, string> kakaoIDs, HSPResult result); }

	// Member no -> Kakao id, as a test puts them; a guest has none.
	public static Dictionary<long, string> kakaoIds = new Dictionary<long, string>();

	public static void QueryKakaoIds(List<long> memberNos, HSPQueryKakaoIDsCB cb)
	{
		Dictionary<long, string> d = new Dictionary<long, string>();
		foreach (long no in memberNos)
		{
			string id;
			if (kakaoIds.TryGetValue(no, out id))
				d[no] = id;
		}
		cb.OnKakaoIDsReceive(d, new HSPResult(0));
	}
}

public static class HSPSocial
{
	public interface HSPQueryHSPMemberNosCB { void onHSPMemberNosReceive(Dictionary<string, long> memberNoMap, HSPResult result); }

	public static void QueryHSPMemberNos(List<string> facebookIds, HSPQueryHSPMemberNosCB cb)
	{
		cb.onHSPMemberNosReceive(new Dictionary<string, long>(), new HSPResult(0));
	}
}

public static class HSPFacebook
{
	public interface HSPFacebookVerifyAuthenticationCB { void OnAuthenticationVerify(HSPResult result); }

	public static void VerifyAuthentication(HSPFacebookVerifyAuthenticationCB cb)
	{
		cb.OnAuthenticationVerify(new HSPResult(-1));
	}
}

public static class HSPCGP
{
	public enum HSPPromotionState { NONE, READY_FOR_REWARD }

	public interface HSPCheckPromotionCB { void OnCheckPromotion(HSPPromotionState state, HSPResult result); }

	public class HSPPromotionInfo
	{
		public string rewardCode = string.Empty;
		public string bannerLandUrl = string.Empty;
		public string buttonUrl = string.Empty;

		public string GetRewardCode() { return rewardCode; }
		public string GetPromotionBannerLandUrl() { return bannerLandUrl; }
		public string GetButtonUrl() { return buttonUrl; }
	}

	// The promotion a test offers; none by default.
	public static HSPPromotionState state = HSPPromotionState.NONE;
	public static HSPPromotionInfo info = new HSPPromotionInfo();

	public static void CheckPromotion(HSPCheckPromotionCB cb)
	{
		cb.OnCheckPromotion(state, new HSPResult(0));
	}

	public static HSPPromotionInfo GetPromotionInfo()
	{
		return info;
	}

	public static bool CompletePromotion()
	{
		if (state != HSPPromotionState.READY_FOR_REWARD)
			return false;
		state = HSPPromotionState.NONE;
		return true;
	}

	public static bool LaunchPromotion()
	{
		return false;
	}
}

public static class HSPUtil
{
	public interface HSPAlertViewWithToastTermsCB { void onCheckResult(bool agree); }

	// No one is there to agree to the terms unless a test says so.
	public static bool agreeTerms;

	public static void AlertViewWithToastTerms(HSPAlertViewWithToastTermsCB cb)
	{
		cb.onCheckResult(agreeTerms);
	}
}
