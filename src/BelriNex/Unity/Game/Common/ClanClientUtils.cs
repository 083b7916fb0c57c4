/*
 * Runs the clan reinforcement request. It rejects players without a valid clan or without free
 * bunker space, then opens an input dialog prefilled with the last request text (or a localized
 * default). On confirm it sends the request and shows the reply or a not-enough-resources box.
 */
using Common.Nexus;
using UnityEngine;
using System;
using BelriNex.Model.Clan;
using BelriNex.Unity.Game.Ui;
using BelriNex.Model.User;

namespace BelriNex.Unity.Game.Common {
	public static class ClanClientUtils {
		// Запросить юнитов
		public static bool MaxClanUnits {
			get {
				// Having no bunker counts as full, so the request is blocked.
				var bunker = Share.City.Buildings.ClanBunker();
				if (bunker == null) {
					return true;
				}
				// Full once the current clan unit weight reaches the bunker capacity: weight 20
				// with capacity 20 is full.
				return Share.User.City.Weapons.ClanUnits.Weight >= bunker.ClanBunkerLevelDescription.UnitCapacity;
			}
		}

		public static void RequestTroopsDialog(Func<bool> immediate, Action callback) {
			var clan = Share.User.Clan;
			if (!clan.Valid) {
				MessageBoxLayer.Warning(global::Unity.Localization.LangUtils.Lang("MessageBox.ClanHelp.NoClan"), true);
				return;
			}
			if (MaxClanUnits) {
				MessageBoxLayer.Warning(global::Unity.Localization.LangUtils.Lang("MessageBox.ClanHelp.NoSpace"), true);
				return;
			}
			string requestHelpText = PlayerPrefs.GetString("request_help_text");
			if (string.IsNullOrEmpty(requestHelpText)) {
				requestHelpText = global::Unity.Localization.LangUtils.Lang("ClanChat.HelpRequest");
			}
			MessageBoxLayer.ShowInputTextDialog(global::Unity.Localization.LangUtils.Lang("MessageBox.ClanHelp.InputTextHeader"), global::Unity.Localization.LangUtils.Lang("MessageBox.ClanHelp.InputTextComment"),
					 RequestAction(immediate, callback), null, 50, requestHelpText);
		}

		private static Action<string> RequestAction(Func<bool> immediate, Action callback) {
			return txt => {
				// The raw text is saved before the tags are stripped, so the next dialog shows it
				// as typed.
				PlayerPrefs.SetString("request_help_text", txt);
				txt = StringUtils.RemoveTextMeshProTags(txt, false);
				// A null immediate counts as true.
				var reply = Share.Client.Clan.RequestHelp(txt, immediate == null || immediate(), RequestHelpCallback(callback), false);
				if (reply == ClanReply.Success) {
					// On Success of the check the request is sent with the last argument true; that
					// result is not checked.
					Share.Client.Clan.RequestHelp(txt, immediate == null || immediate(), RequestHelpCallback(callback), true);
				} else if (reply == ClanReply.NoResources) {
					MessageBoxLayer.ShowNotEnough(Share.City.Weapons.ImmediateRequestHelpCost(), null, null);
				}
				// The callback runs here whatever the reply, and it can also run again from
				// RequestHelpCallback when a reply arrives.
				if (callback != null) { callback(); }
			};
		}

		private static Action<ClanReply> RequestHelpCallback(Action callback) {
			return reply => {
				MessageBoxLayer.ShowRequestHelpReply(reply);
				if (callback != null) { callback(); }
			};
		}
	}
}
