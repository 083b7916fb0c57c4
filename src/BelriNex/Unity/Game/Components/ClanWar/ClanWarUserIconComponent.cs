/*
 * Wraps a pooled ClanWarUserIcon placed over a model, fills it from a UInfo and picks its bounds
 * offset scale by the info's Index. Clicks are passed on as this component rather than as the user
 * id.
 */
using System;
using Common.Nexus;
using BelriNex.Unity.Game.Ui;
using Unity.Utils;
using static Unity.Utils.PoolManager;
using UnityEngine;

namespace BelriNex.Unity.Game.Components.ClanWar
{
	public class ClanWarUserIconComponent : UiOverModel
	{
		private readonly ClanWarUserIcon _clanWarUserIcon;

		/// <summary>
		/// Indexed by Info.Index, so Index must be 0 through 7.
		/// </summary>
		private static readonly Single[] UserIconsLocalScale = { -0.200f, 0.350f, 0.350f, -0.200f, -0.200f, -0.200f, -0.200f, 0.800f };

		public ClanWarUserIconComponent(ClanWarVictimIslands.UInfo userInfo, GameObject model, PooledObject icon, Action<ClanWarUserIconComponent> onClick)
			: base(model, icon)
		{
			Info = userInfo;
			_clanWarUserIcon = icon.Model.GetComponent<ClanWarUserIcon>();
			// The icon's id argument is ignored, and the callback receives this wrapper, which
			// carries the full Info.
			_clanWarUserIcon.OnClick = id => onClick(this);
			_clanWarUserIcon.Set(userInfo.UserId, userInfo.MyVictoryStars, userInfo.Points);

			LocalOffsetBoundsScale = UserIconsLocalScale[Info.Index];
		}

		public UserLabelScript UserLabelScript
		{
			get
			{
				return _clanWarUserIcon == null ? null : _clanWarUserIcon.UserLabelScript;
			}
		}

		public ClanWarVictimIslands.UInfo Info { get; private set; }

        /// <summary>
        /// Offsets the icon's world position by half its scaled width to the right (to the left
        /// when toRight is false) and by half its scaled height upward, e.g. width 100 at scale 0.5
        /// gives x = 25, or -25 to the left.
        /// </summary>
        public Vector2 PointerPos(bool toRight)
        {
            var rt = _clanWarUserIcon.RectTransform();
            var scale = rt.lossyScale;
            var x = rt.GetWidth() * scale.x / 2;
            if (!toRight) x *= -1;

            var y = rt.GetHeight() * scale.y / 2;

            return (Vector2)rt.position + new Vector2(x, y);
        }

        public override void Destroy()
		{
			base.Destroy();

			// Cleared after the base teardown, so Info is null on a destroyed component.
			Info = null;
		}
	}
}
