/*
 * Base for panels shown in a window: each fixes its PanelType at construction, can be filled for
 * an object id and tab, and must save and restore its state through a WindowContext.
 */
using Common.Nexus;
using BelriNex.Unity.Game.Ui.Home;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui
{
	public abstract class WindowContentPanel : MonoBehaviour
	{
		protected WindowContentPanel(PanelType panelType)
		{
			Type = panelType;
		}

		public PanelType Type { get; private set; }

		public string HeaderLang { get; protected set; }

		public virtual bool HasTabs { get { return false; } }

		public virtual void FillPanel(ObjectId id, int activeTab = -1)
		{
		}

		public abstract void RestoreFromContext(WindowContext windowContext);

		public abstract WindowContext GetContext();
	}
}
