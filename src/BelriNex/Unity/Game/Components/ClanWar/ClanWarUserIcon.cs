/*
 * Shows one user in a clan war list with a points label and reports clicks with that user's id.
 * When myVictoryStars is above zero, it dims the name and hides the points.
 */
using System;
using Common.Nexus;
using BelriNex.Unity.Game.Ui;
using TMPro;
using UnityEngine;

namespace BelriNex.Unity.Game.Components.ClanWar
{
	public class ClanWarUserIcon : MonoBehaviour
	{
		private const float DefeatedAlpha = 0.5f;

		public Action<ObjectId> OnClick;
		public TextMeshProUGUI Points;
		public GameObject PointsIcon;

		private ObjectId _userId;
		private UserLabelScript _userLabelScript;
		private float _noDefeatedAlpha = 1;

		public UserLabelScript UserLabelScript
		{
			// First access caches the label and its starting name alpha; Set reads this property
			// before changing the color, so the undimmed alpha is what gets recorded.
			get
			{
				if (_userLabelScript == null)
				{
					_userLabelScript = GetComponent<UserLabelScript>();
					_noDefeatedAlpha = _userLabelScript.Username.color.a;
				}

				return _userLabelScript;
			}
		}

		public void Set(ObjectId userId, int myVictoryStars, int points)
        {
			_userId = userId;

			var labelScript = UserLabelScript;
            labelScript.SetUser(userId, null, null);

			// Any star count above zero takes the dimmed branch, e.g. 1 star sets alpha 0.5 and
			// hides the points.
			var isDefeated = myVictoryStars > 0;

			Points.gameObject.SetActive(!isDefeated);
			PointsIcon.SetActive(!isDefeated);

			var color = labelScript.Username.color;
			color.a = isDefeated ? DefeatedAlpha : _noDefeatedAlpha;
			UserLabelScript.Username.color = color;

			if (isDefeated)
			{
				return;
			}

			Points.text = points.ToString();
		}

		public void OnClickButton()
		{
            // OnClick may be unset, in which case clicks are ignored.
            if (OnClick != null)
            {
                OnClick(_userId);
            }
		}
	}
}
