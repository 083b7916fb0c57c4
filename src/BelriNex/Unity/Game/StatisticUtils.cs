/*
 * Sends the game's usage events, such as app start and exit, building, shop, battle and world map
 * actions, to Share.Statistic, and does nothing when that client is null. Each public method
 * passes alternating keys and values to Send, which turns them into a string map and sends one
 * repeating event. PatchData adds the user id and town hall level to an outgoing map, but only
 * while a client session is active and a user exists. Subscribe and Unsubscribe attach the defence
 * report to a City's DefenceComplete event, and must be called in pairs: a second Subscribe
 * without an Unsubscribe reports each defence twice.
 */
using System;
using System.Collections.Generic;
using Common.Geometry;
using BelriNex.Model.Battle;
using BelriNex.Model.Config;
using BelriNex.Model.Pve;
using BelriNex.Model.Types;
using BelriNex.Model.User;

namespace BelriNex.Unity.Game
{
	/// <summary>
	/// The game's statistic events: each call names an event and sends it with its values to
	/// Share.Statistic.
	/// </summary>
	public static class StatisticUtils
	{
		/// <summary>
		/// Reads keyValues as key/value pairs and converts values with the invariant culture, so
		/// numbers and booleans look the same on every device locale. For example, ("hd", true,
		/// "manual", false) becomes hd="True" and manual="False". A trailing key with no value is
		/// dropped by the i + 1 bound. A repeated key keeps its last value. A null value becomes an
		/// empty string. A key that is not a string throws on the cast.
		/// </summary>
		private static void Send(string name, params object[] keyValues)
		{
			// Returns before building the map, so events cost nothing when there is no statistic
			// client.
			if (Share.Statistic == null)
				return;
			var data = new Dictionary<string, string>();
			for (int i = 0; i + 1 < keyValues.Length; i += 2)
				data[(string)keyValues[i]] = Convert.ToString(keyValues[i + 1], System.Globalization.CultureInfo.InvariantCulture);
			Share.Statistic.SendRepeatingEvent(name, data);
		}

		/// <summary>
		/// Adds the player's id and town hall level to every event the statistic client sends.
		/// </summary>
		public static void PatchData(string name, Dictionary<string, string> data)
		{
			// Leaves the map unchanged outside an active session or without a user.
			if (data == null || Share.Client == null || !Share.Client.SessionActive || Share.User == null)
				return;
			data["user_id"] = UserId();
			data["hq_level"] = BuildingsUtils.HqLevel(Share.City.Buildings).ToString();
		}

		/// <summary>
		/// Needs Share.User to be set; PatchData checks this before calling it.
		/// </summary>
		public static string UserId()
		{
			return Share.User.Id.ToString();
		}

		public static void Start(string appVersion) { Send("start", "version", appVersion); }
		/// <summary>
		/// Whole seconds since Share.StartTime; the cast truncates, so 125.9 seconds is sent as
		/// 125.
		/// </summary>
		public static void Exit() { Send("exit", "session_sec", (int)(DateTime.UtcNow - Share.StartTime).TotalSeconds); }
		public static void SdHdChange(bool hd, bool manual) { Send("sd_hd", "hd", hd, "manual", manual); }
		public static void SceneChange(string name) { Send("scene_change", "scene", name); }
		public static void Lag(TimeSpan sinceAuth) { Send("lag", "authed_sec", (int)sinceAuth.TotalSeconds); }
		public static void Switched() { Send("switched"); }
		public static void Disconnect(DateTime lastConnect, DateTime firstConnect)
		{
			// Both ages are counted back from the current UTC time and truncated to whole seconds.
			Send("disconnect", "since_connect_sec", (int)(DateTime.UtcNow - lastConnect).TotalSeconds, "since_first_sec", (int)(DateTime.UtcNow - firstConnect).TotalSeconds);
		}
		public static void NotificationClicked(int id) { Send("notification_clicked", "id", id); }

		/// <summary>
		/// Each Subscribe adds one more handler to the event, so calls must be matched by
		/// Unsubscribe on the same city.
		/// </summary>
		public static void Subscribe(City city) { city.DefenceComplete += DefenceComplete; }
		public static void Unsubscribe(City city) { city.DefenceComplete -= DefenceComplete; }
		private static void DefenceComplete(BattleSummary summary) { Send("defence", "stars", summary.Stars, "damage", summary.Damage); }

		public static void Attacked(int wins, int looses, int total, TimeSpan longestAgo)
		{
			// The total argument goes out under the key "rating", and the longest gap is truncated
			// to whole minutes.
			Send("attacked", "wins", wins, "looses", looses, "rating", total, "longest_ago_min", (int)longestAgo.TotalMinutes);
		}
		public static void AttackedClose(int wins, int looses, int total) { Send("attacked_close", "wins", wins, "looses", looses, "rating", total); }

		public static void Build(BuildingDescription building, bool moved) { Send("build", "name", building.Name, "moved", moved); }
		public static void Moved(BuildingDescription building, int index) { Send("moved", "name", building.Name, "index", index); }
		/// <summary>
		/// Sends one above the building's current Level, so a level 3 building reports 4.
		/// </summary>
		public static void Upgrade(Building building, int count) { Send("upgrade", "name", building.Description.Name, "level", building.Level + 1, "count", count); }
		public static void RemoveObstacle(Obstacle obstacle) { Send("remove_obstacle", "id", obstacle.Description.Id); }
		public static void Research(IWeaponDescription desc) { Send("research", "type", desc.Type, "id", desc.Id); }
		/// <summary>
		/// Sends one event per weapon entry; an empty dictionary sends nothing.
		/// </summary>
		public static void Ordered(Dictionary<IWeaponDescription, int> ordered)
		{
			foreach (var o in ordered)
				Send("ordered", "type", o.Key.Type, "id", o.Key.Id, "count", o.Value);
		}
		public static void BuildingInfoWindow(Building building, int closedComment) { Send("building_info", "name", building.Description.Name, "comment", closedComment); }
		/// <summary>
		/// The enum id is sent by its name, through Convert.ToString.
		/// </summary>
		public static void Achievement(AchievementId id) { Send("achievement", "id", id); }
		public static void QuestRewardCollected(int quest) { Send("quest_reward", "quest", quest); }
		public static void TipClick(int quest) { Send("tip_click", "quest", quest); }
		public static void Dialog(string id) { Send("dialog", "id", id); }
		public static void Camera(bool rotate) { Send("camera", "rotate", rotate); }
		public static void CameraTutorialFinished(bool rotated, bool tilted, bool skipped) { Send("camera_tutorial", "rotated", rotated, "tilted", tilted, "skipped", skipped); }

		public static void Payment(Payment payment, int gems) { Send("payment", "item", payment.ItemId, "order", payment.OrderId, "gems", gems); }
		public static void OfferStart(SpecialOffer offer) { Send("offer_start", "offer", offer.StringCode); }
		public static void OfferBuy(SpecialOffer offer, int gems) { Send("offer_buy", "offer", offer.StringCode, "gems", gems); }
		public static void InShop() { Send("in_shop"); }
		public static void ShopCategory(string category) { Send("shop_category", "category", category); }
		public static void ShowAdIcon(int place) { Send("show_ad_icon", "place", place); }
		public static void RateMe(string answer) { Send("rate_me", "answer", answer); }
		public static void ChatOpen() { Send("chat_open"); }
		public static void ChatClose(int sentGlobal, int sentClan) { Send("chat_close", "global", sentGlobal, "clan", sentClan); }
		public static void Replay(bool defence, int stars, int damage) { Send("replay", "defence", defence, "stars", stars, "damage", damage); }

		public static void BattleStart(int maxWait, int averageWait, int clanWarPoints) { Send("battle_start", "max_wait", maxWait, "average_wait", averageWait, "war_points", clanWarPoints); }
		public static void BattleEnd(Battle battle) { Send("battle_end", "stars", battle.Summary.Stars, "damage", battle.Summary.Damage); }
		public static void BattleEndTutorial(Battle battle, int taps, int level) { Send("battle_end_tutorial", "level", level, "taps", taps, "stars", battle.Summary.Stars); }
		public static void PvpBattleClosed(int searches, BattleSummary summary) { Send("pvp_closed", "searches", searches, "stars", summary.Stars); }
		public static void ZorgsAttack(int level, int stars) { Send("zorgs_attack", "level", level, "stars", stars); }

		public static void GotoWorld() { Send("goto_world"); }
		public static void HomeFromWorld() { Send("home_from_world"); }
		public static void ExploreSky() { Send("explore_sky"); }
		/// <summary>
		/// The two coordinates go out as separate keys, formatted with the invariant culture.
		/// </summary>
		public static void Reveal(Vector position) { Send("reveal", "x", position.X, "y", position.Y); }
		public static void PlantTap() { Send("plant_tap"); }
		public static void PlantBattleTap() { Send("plant_battle_tap"); }
		public static void PlantBattleFromBaseTap() { Send("plant_battle_from_base_tap"); }
		public static void PveStartBattle(bool shipArmy) { Send("pve_start_battle", "ship_army", shipArmy); }
		public static void PveFightResult(Vector position, PveFightResult result) { Send("pve_fight", "x", position.X, "y", position.Y, "win", result.Win); }
		public static void FlyOut(Vector to) { Send("fly_out", "x", to.X, "y", to.Y); }
		public static void SkyGoto(Vector from, Vector to) { Send("sky_goto", "from_x", from.X, "from_y", from.Y, "x", to.X, "y", to.Y); }
		public static void ArmyPickupClose(int moved, int storage, string how) { Send("army_pickup_close", "moved", moved, "storage", storage, "how", how); }
	}
}
