/*
 * Hosts three content panels (user info with clan search, clan info and leaderboard) in one framed
 * layer and switches between them with a back history. BindPanel hides every registered panel,
 * optionally clears the history, then activates the requested one. SetActivePanel pushes a
 * snapshot of the outgoing panel onto _contextsStack before filling the new one, and
 * OnBackButtonClick pops a snapshot and restores the matching panel looked up in Type2Panel. Clan
 * taps inside the user panels go through OnClanInfoClick, so they add history, and the header back
 * button is bound only while that history is non-empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Nexus;
using Model.Types;
using BelriNex.Model.Clan;
using Unity.GameEngine;
using Unity.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui.Home
{
	public class InfoAndRatingsLayer : UiLayerWithFrame
	{
		public ClanInfoPanel ClanInfoPanel;
		public UserInfoAndClanSearchPanel UserInfoAndClanSearchPanel;
		public LeaderboardPanel LeaderboardPanel;
		public GameObject MyLeagueChangedBackground;

		public Image ShapesLeft;
		public Image ShapesRight;

		public GameObject TopEdgeBackgroundForTabs;

		/// <summary>
		/// Static map shared by every instance; FindComponents sets each key, so a newer instance
		/// replaces the panels of an older one. PanelType.None maps to null so callers can bind
		/// "no panel".
		/// </summary>
		private static readonly Dictionary<PanelType, WindowContentPanel> Type2Panel = new Dictionary<PanelType, WindowContentPanel> { { PanelType.None, null } };

		/// <summary>
		/// Each entry is the context of a panel that was replaced, tagged with its PanelType so
		/// OnBackButtonClick can find that panel again through Type2Panel.
		/// </summary>
		private readonly Stack<WindowContext> _contextsStack = new Stack<WindowContext>();
		/// <summary>
		/// Null before the first bind and after ClearStack, in which case SetActivePanel pushes
		/// nothing.
		/// </summary>
		private WindowContentPanel _activePanel;
		private bool _initialized;

		/// <summary>
		/// Runs once per instance; the guard keeps the panels from being registered again
		/// when called again.
		/// </summary>
		private void FindComponents()
		{
			if (_initialized)
			{
				return;
			}

			// Both the search panel and its nested user panel route clan taps to OnClanInfoClick,
			// so opening a clan from either keeps the current panel on the back stack.
			UserInfoAndClanSearchPanel.OnClanInfoAction = OnClanInfoClick;
			Type2Panel[PanelType.UserInfoAndSearch] = UserInfoAndClanSearchPanel;
			UserInfoAndClanSearchPanel.UserInfoPanel.OnClanInfoAction = OnClanInfoClick;

			ClanInfoPanel.OnClanPerksAction = OnClanPerksClick;
			Type2Panel[PanelType.ClanInfo] = ClanInfoPanel;
			Type2Panel[PanelType.Leaderboard] = LeaderboardPanel;
			LeaderboardPanel.MainWindowBackground = MyLeagueChangedBackground;

			Header.SetClose(Close);
			_initialized = true;
		}

		private void Close()
		{
			Scene.Close();
		}

		private void ClearStack()
		{
			_contextsStack.Clear();
			_activePanel = null;
		}

		/// <summary>
		/// Clears the history so the next opening starts without a back button, and unloads the
		/// shape sprites that SetActivePanel loads.
		/// </summary>
		protected override void OnExitSceneStack()
		{
			ClearStack();

			LeaderboardPanel.OnExit();
			ClanInfoPanel.OnExit();

			Share.ImageManager.UnloadSpritesFromImages(ShapesLeft, ShapesRight);
			UserInfoAndClanSearchPanel.ClanSearchScript.ScrollOptimizer.ResetScrollPos();
			ClanInfoPanel.ScrollOptimizer.ResetScrollPos();
		}

		private void SetActivePanel(WindowContentPanel newActivePanel, ObjectId id)
		{
			FindComponents();
			// Loaded on every activation; OnExitSceneStack unloads them.
			Share.ImageManager.LoadShapeSprites(ShapesLeft, ShapesRight, null);

			if (_activePanel != null)
			{
				WindowContext ctx = _activePanel.GetContext();
				// The stack holds contexts rather than panels, so the type has to travel with the
				// context.
				ctx.PanelType = _activePanel.Type;
				_contextsStack.Push(ctx);
				_activePanel.gameObject.SetActive(false);
			}

			newActivePanel.FillPanel(id);
			_activePanel = newActivePanel;

			// Runs after _activePanel is reassigned because it reads the new panel's tab and
			// header settings.
			SetHeaderViewForActivePanel();		
			// Back is offered only when history exists: user info followed by a clan tap leaves
			// one context on the stack, so back is bound.
			Header.SetBack(_contextsStack.Count == 0 ? (Action)null : OnBackButtonClick);
			// The league-change background shows only on the leaderboard, with an unseen change
			// and a non-zero league.
			MyLeagueChangedBackground.SetActive(newActivePanel.Type == PanelType.Leaderboard && (Share.User.UnseenLeagueChange && Share.User.League != 0));
		}

		public void BindPanel(PanelType panelType, ObjectId id, bool clearStack = false)
		{
			FindComponents();

			if (clearStack)
			{
				ClearStack();
			}

			// Hides all registered panels first; the null entry for PanelType.None is skipped, so
			// binding None leaves every panel hidden.
			foreach (WindowContentPanel panel in Type2Panel.Values)
			{
				if (panel != null)
				{
					panel.gameObject.SetActive(false);
				}
			}

			WindowContentPanel p = Type2Panel[panelType];
			if (p != null)
			{
				// Without clearStack, a panel that is already active is pushed as history even
				// though it was just hidden above.
				SetActivePanel(p, id);
			}

			// Reported after SetActivePanel has already read UnseenLeagueChange for the
			// background.
			if (panelType == PanelType.Leaderboard && Share.User.UnseenLeagueChange)
			{
				Share.Client.SeenLeagueChange(Share.User.League, Share.User.LeagueIndex);
			}
		}

		private void OnClanInfoClick(ObjectId clanId)
		{
			SetActivePanel(ClanInfoPanel, clanId);
		}

		private void OnClanPerksClick()
		{
		}

		private void SetHeaderViewForActivePanel()
		{
			// Tabbed panels show the tab edge background instead of the header title, and the
			// title text is set only when the title is visible.
			TopEdgeBackgroundForTabs.SetActive(_activePanel.HasTabs);
			Header.Title.SetActive(!_activePanel.HasTabs);

			if (!_activePanel.HasTabs)
				Header.SetLangText(_activePanel.HeaderLang);
		}

		private void OnBackButtonClick()
		{
			FindComponents();

			_activePanel.gameObject.SetActive(false);
			// Never empty here, because the back button is bound only while the stack count is
			// above zero.
			WindowContext ctx = _contextsStack.Pop();
			_activePanel = Type2Panel[ctx.PanelType];
			_activePanel.RestoreFromContext(ctx);
			
			SetHeaderViewForActivePanel();

			// Unbinds back once the last snapshot has been restored.
			if (!_contextsStack.Any())
			{
				Header.SetBack(null);
			}
		}
	}
}
