/*
 * Journal window with three toggle tabs. Each toggle handler calls the callback from Init when its
 * tab turns on and updates the tab's look on every change, so Init must run before any toggle
 * fires because _show is called without a null check.
 */
using System;
using Common.Nexus;
using Model.Messages;
using BelriNex.Unity.Game.Ui.Scroll;
using TMPro;
using Unity.GameEngine;
using Unity.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui.Home
{
	public class JournalLayer : UiLayerWithFrame
	{
		public Toggle DefenceButton;
		public Toggle AttackButton;
		public Toggle MailButton;

		public const string Defence = "";
		public const string Attack = null;

		public TextMeshProUGUI NoMessagesText;
		public JournalMessagesScrollOptimizer ScrollOptimizer;

		private Action<JournalTabs> _show;

		public void Init(Action<JournalTabs> show)
		{
			_show = show;
		}

		public JournalTabs GetActiveTab()
		{
			// Checked in the order Attack, Defence, Mail.
			if (AttackButton.isOn)
			{
				return JournalTabs.Attack;
			}
			if (DefenceButton.isOn)
			{
				return JournalTabs.Defence;
			}
			// None when no toggle is on.
			return MailButton.isOn ? JournalTabs.Mail : JournalTabs.None;
		}

		public void OnCloseClick()
		{
			Scene.Close();
		}

		public void OnDefence(bool newValue)
		{
			if (newValue)
			{
				_show(JournalTabs.Defence);
			}
			DefenceButton.ChangeTabView(newValue);
		}

		public void OnAttack(bool newValue)
		{
			if (newValue)
			{
				_show(JournalTabs.Attack);
			}
			AttackButton.ChangeTabView(newValue);
		}

		public void OnMail(bool newValue)
		{
			if (newValue)
			{
				_show(JournalTabs.Mail);
			}
			MailButton.ChangeTabView(newValue);
		}

		/// <summary>
		/// Scroll position is reset so the journal reopens at the top.
		/// </summary>
		protected override void OnExitSceneStack()
		{
			base.OnExitSceneStack();
			ScrollOptimizer.ResetScrollPos();
		}
	}
}
