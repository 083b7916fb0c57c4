using UnityEngine;

namespace BelriNex.Unity.Game.Ui.Battle
{
    /// <summary>
    /// Editor-only overlay of the battle's city map; its root object is made on first use.
    /// </summary>
    public class DebugCityMap
    {
        private GameObject _root;

        public void SetActive(bool value)
        {
            if (_root == null)
            {
                if (!value)
                    return;
                _root = new GameObject("DebugCityMap");
            }
            _root.SetActive(value);
        }
    }
}
