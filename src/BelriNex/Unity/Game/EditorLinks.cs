/*
 * Holds shop building sprites assigned in the Unity inspector.
 */
using UnityEngine;

namespace BelriNex.Unity.Game
{
    public class EditorLinks : MonoBehaviour {
        [Header("Картинки для магазина")]
        public BuildingLinks.BuildingShopSprite[] ShopSprites;
    }
}
