/*
 * Stacks up to four pooled warning messages on the topmost UI layer. Each new message is anchored
 * at 75% of the screen height and pushes the earlier ones up by its own text height. Removal is
 * always oldest-first: when the list is full, the oldest message goes at once; otherwise a removal
 * is scheduled 7 seconds later on the engine. A timer removes whichever message is oldest when it
 * fires, not the message it was scheduled with.
 */
using Unity.GameEngine;
using Unity.Utils;
using static global::Unity.Utils.PoolManager;
using UnityEngine;
using TimeSpan = System.TimeSpan;

namespace BelriNex.Unity.Game.Ui
{
    /// <summary>
    /// Показывает предупреждения
    /// </summary>
    public class WarningMessages
    {
        /// <summary>
        /// Максимальное количество сообщений за раз
        /// </summary>
        private const int MaxMessages = 4;

        /// <summary>
        /// Делегат движка
        /// </summary>
        private readonly UiEngine _engine;

        /// <summary>
        /// Все сообщения
        /// </summary>
        private readonly System.Collections.Generic.List<PooledObject> _messages
            = new System.Collections.Generic.List<PooledObject>();

        internal WarningMessages(UiEngine engine)
        {
            _engine = engine;
        }

        public void Message(PooledObject obj)
        {
            // At the limit, the oldest message is dropped right away and no new timer is added.
            // Example: a fifth message removes the first one and adds none of its own.
            if (_messages.Count >= MaxMessages)
            {
                Remove();
            }
            else
            {
                _engine.Enqueue(Remove, TimeSpan.FromSeconds(7));
            }

            // 100 is used when the message has no TextMeshProUGUI to measure.
            float objHeight = 100;

            Transform root = _engine.LayerManager.RootCanvas.TopmostLayer;
            obj.Model.transform.SetParent(root);

            RectTransform rect = obj.Model.RectTransform();
            rect.anchorMin = new Vector2(0, 0.75f);
            rect.anchorMax = new Vector2(1, 0.75f);
            rect.SetPositionOfPivot(Vector2.zero);
            rect.offsetMin = Vector2.zero;
            rect.offsetMax = Vector2.zero;

            obj.Model.SetActive(true);

            var text = obj.Model.GetComponent<TMPro.TextMeshProUGUI>();
            if (text != null)
            {
                text.ForceMeshUpdate();
                // Takes the height from the rendered text, which is why the mesh is forced to
                // update first.
                objHeight = text.textBounds.extents.y * 2f;
            }

            for (int i = 0; i < _messages.Count; i++)
            {
                // Every earlier message moves up by the new message's height, so the newest
                // message sits at the anchor.
                _messages[i].Model.RectTransform().Translate(0, objHeight, 0);
            }

            _messages.Add(obj);
        }

        /// <summary>
        /// Удалить сообщение
        /// </summary>
        private void Remove()
        {
            // A timer can fire after the list has already been emptied by the removals above, so
            // empty is a no-op.
            if (_messages.Count == 0)
            {
                return;
            }

            _messages[0].Destroy();
            _messages.RemoveAt(0);
        }
    }
}
