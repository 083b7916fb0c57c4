/*
 * On enable, activates one of the AngarByLevels objects, chosen by the level of the city's ship
 * building, and deactivates the rest.
 */
using BelriNex.Model.Config;
using BelriNex.Model.User;
using UnityEngine;

namespace BelriNex.Unity.Game.Components.Pve
{
    public class PveAngarSwitcher : MonoBehaviour
    {
        public GameObject[] AngarByLevels;

        public void OnEnable()
        {
            if (Share.Client != null)
            {
                Building building = Share.City.Buildings.FindByDescripition(Share.ConfigCity.Building[SpecialBuilding.Ship]);
                // Level 1 is used when the city has no such building.
                UpdateLevel(building != null ? building.Level : 1);
            }
        }

        private void UpdateLevel(int level)
        {
            // Out-of-range levels are clamped, so level 7 with 4 entries shows the last one. The
            // array must not be empty.
            level = Mathf.Clamp(level, 1, AngarByLevels.Length);
            GameObject activeAngar = AngarByLevels[level - 1];
            for (int i = 0; i < AngarByLevels.Length; ++i)
            {
                GameObject angar = AngarByLevels[i];
                // Null entries are logged and skipped, so one missing level does not stop the
                // others from updating.
                if (angar != null)
                {
                    angar.SetActive(activeAngar == angar);
                }
                else
                {
                    Debug.LogWarning("Null link to angar i=" + i);
                }
            }
        }
    }
}
