/*
 * Base for the offer panels. Set fills the panel and queues its sprites on the layer's loader
 * before the layer commits it, and UnloadSprites releases them when the scene leaves the stack.
 * The helpers read building data from the city config.
 */
using BelriNex.Model.Config;
using BelriNex.Unity.Game.Common;

using UnityEngine;
using Unity.ImageLoader;

namespace BelriNex.Unity.Game.Ui.Home.Offer
{
    public abstract class SpecialOfferTypeBase : MonoBehaviour
    {
        public abstract void Set(SpecialOffer offerValue, SyncImageLoader loader);
        
        public abstract void UnloadSprites();

        protected string GetBuildingSpriteName(SpecialBuilding building)
        {
            return Share.ConfigCity.Building[building].Name;
        }

        protected string GetBuildingNameWithLevel(SpecialBuilding building)
        {
            var getBuildingDescription = Share.ConfigCity.Building[building];
            // The level shown is the building's maximum level at the user's current HQ level.
            return string.Format("{0} {1} {2}", getBuildingDescription.DisplayName(), global::Unity.Localization.LangUtils.Lang("LevelShort"), getBuildingDescription.MaxLevelNumberAt(Share.User.HqLevel));
        }

        protected string GetBuildingName(SpecialBuilding building)
        {
            return Share.ConfigCity.Building[building].DisplayName();
        }
    }
}
