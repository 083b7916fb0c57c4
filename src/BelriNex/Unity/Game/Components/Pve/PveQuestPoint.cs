/*
 * An icon over a quest point; when its button is clicked it reports the point's map cell and the
 * icon's position.
 */
using Common.Geometry;
using Unity.Utils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Components.Pve
{
    public class PveQuestPoint : PveIconOverModel
    {
        public delegate void PveActionQuestPoint(Vector position, Vector3 screenCoords);

        private readonly PveActionQuestPoint _onCLick;

        public PveQuestPoint(GameObject model, Vector3 worldPosition, PoolManager.PooledObject icon, PveActionQuestPoint onCLick)
            : base(model, worldPosition, icon)
        {
            _onCLick = onCLick;
            var button = icon.Model.GetComponentInChildren<Button>(true);
            // Listeners are removed first because the icon comes from a pool, and its button may
            // still carry a handler from a previous use.
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(OnButtonClick);
        }

        public void OnButtonClick()
        {
            // Converts the world position back to a model cell, and passes the icon's UiComponent
            // position as the screen coordinates.
            if (_onCLick != null)
                _onCLick(ViewPve.View2Model(WorldPosition), UiComponent.position);
        }
    }
}
