using UnityEngine;

namespace BelriNex.Unity.Game.BuildingGameObject {
    /// <summary>
    /// Класс для визуализации дебаг грида
    /// </summary>
    public class GridDebug : MonoBehaviour {
    }
}
