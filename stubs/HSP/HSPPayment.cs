// Stand-in for the HSP SDK's HSPPayment and HSPItemDelivery: unpaid (failure) unless a test sets paid.
using System.Collections.Generic;

public static class HSPPayment
{
	public interface HSPPurchaseCB { void OnPurchase(HSPResult result); }

	public static bool paid;

	public static void Purchase(string itemCode, HSPPurchaseCB cb)
	{
		if (!paid)
		{
			cb.OnPurchase(new HSPResult(-1));
			return;
		}
		HSPItemDelivery.pending.Add(itemCode);
		cb.OnPurchase(new HSPResult(0));
	}
}

public static class HSPItemDelivery
{
	public interface HSPRequestItemDeliveryCB { void OnRequestItemDelivery(HSPResult result, long transactionId, List<HSPItemInfo> itemInfoList, string receipt); }

	public class HSPItemInfo
	{
		private long sequence;

		public HSPItemInfo(long sequence)
		{
			this.sequence = sequence;
		}

		public long GetItemSequence()
		{
			return sequence;
		}
	}

	internal static List<string> pending = new List<string>();
	private static long lastNo;

	// Answers the items bought since the last delivery; the receipt is their item codes joined by ','.
	public static void RequestItemDelivery(HSPRequestItemDeliveryCB cb)
	{
		if (!HSPPayment.paid)
		{
			cb.OnRequestItemDelivery(new HSPResult(-1), 0, null, null);
			return;
		}
		List<HSPItemInfo> items = new List<HSPItemInfo>();
		foreach (string code in pending)
			items.Add(new HSPItemInfo(++lastNo));
		string receipt = string.Join(",", pending.ToArray());
		pending.Clear();
		cb.OnRequestItemDelivery(new HSPResult(0), ++lastNo, items, receipt);
	}
}
