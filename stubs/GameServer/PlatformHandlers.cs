// The game server's plain stand-in: the messages of the platform paths (item delivery, coupons, withdrawal, account remap, invitations).
using System.Collections.Generic;
using TelteLor.MiniJSON;

namespace GameServer
{
	public partial class GameServerStandIn
	{
		// Cash each store item code gives when delivered, and the coupon codes the server accepts once.
		public readonly Dictionary<string, long> ItemCash = new Dictionary<string, long>();
		public readonly List<string> Coupons = new List<string>();

		void AddPlatformHandlers()
		{
			handlers["deliver_item_req"] = DeliverItem;
			handlers["load_user_event_shop_req"] = (a, r) => Reply("ok", "_user_event_shop", List());
			handlers["withdraw_user_req"] = Withdraw;
			handlers["load_existing_friend_info_once_req"] = (a, r) => Reply("ok", "array_friend_info", List());
			handlers["save_sns_info_req"] = (a, r) => Reply("ok", "_user_game", List(a.user));
			handlers["is_available_to_invite_friend_req"] = (a, r) => Reply("ok");
			handlers["invite_friend_req"] = (a, r) => Reply("ok", "_user_friend_invitation",
				List(Row("friend_account_id", r.GetString("friend_account_id"), "friend_account_type", r.GetString("friend_account_type"), "last_invitation_date", Now())));
		}

		// The receipt holds the bought item codes joined by ','; each known one adds its cash.
		JsonDic DeliverItem(Account a, JsonDic req)
		{
			long cash = 0;
			foreach (string code in req.GetString("delivery_receipt").Split(','))
			{
				long c;
				if (!ItemCash.TryGetValue(code, out c))
					return Reply("invalid receipt");
				cash += c;
			}
			a.user["cash"] = a.user.GetLong("cash") + cash;
			return Reply("ok", "_user_game", List(a.user), "package_item", List(), "_user_time_service", Values(State(a, "time_service")), "_user_event_shop", List());
		}

		JsonDic Withdraw(Account a, JsonDic req)
		{
			lock (Accounts)
				Accounts.Remove(a.account_id);
			return Reply("ok");
		}
	}
}
