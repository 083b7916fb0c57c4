/*
 * Fills a treasure tooltip with the cell its route button flies to and the reward to show.
 */
namespace BelriNex.Unity.Game.Ui.Pve
{
	using global::Common.Geometry;
	using Model.Types;
	using UnityEngine.UI;

	/// <summary>
	/// Слой с информацией о ресурсах в сундуке. 
	/// </summary>
	public class PveTreasureInfoLayer : PveTipLayerWithRouteButton
	{
		public ResourceAmount Reward;

        public Image Image;

        private Vector _routePos;

        public override Vector RoutePos
        {
            get { return _routePos; }
        }

		public void Set(Resources reward, Vector pos)
		{
			_routePos = pos;

            if (RouteButton != null)
            {
                RouteButton.SetActive(!QuestsUtils.InTutorial());
            }

            // Only the first non-zero resource of the reward is shown.
            Reward.Set(reward.FirstNonZero(), reward[reward.FirstNonZero()], false);
		}
	}
}
