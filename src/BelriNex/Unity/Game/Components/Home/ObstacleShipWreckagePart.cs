/*
 * On each enable, hides the linked ship part during the tutorial intro and shows it otherwise.
 */
using UnityEngine;

namespace BelriNex.Unity.Game.Components.Home
{
  public class ObstacleShipWreckagePart : MonoBehaviour
  {
    public GameObject ShipPart;

    public void OnEnable()
    {
      if (ShipPart != null)
      {
        ShipPart.SetActive(!QuestsUtils.IsTutorialIntro());
      }
    }
  }
}
