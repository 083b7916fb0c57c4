/*
 * A chat panel shown when the player has no clan. It loads the "flyagers" NPC sprite into its
 * image while enabled and unloads it when disabled. The button runs whatever action was last
 * passed to SetAction, and does nothing if none was set.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui
{
    /// <summary>
    /// Панель пустого чата без клана
    /// </summary>
    public class NoClanChatPanel : MonoBehaviour
    {
        public Image JoinClanImage;

        private Action _onClick;

        public void OnEnable()
        {
            Share.ImageManager.LoadNpcSprite("flyagers", JoinClanImage);
        }

        public void OnDisable()
        {
            Share.ImageManager.UnloadSpriteFromImage(JoinClanImage, false, false);
        }

        /// <summary>
        /// Задать действие по нажатию на кнопку
        /// </summary>
        /// <param name="onClick">обработчик</param>
        public void SetAction(Action onClick)
        {
            // Replaces any earlier action. Passing null turns the button into a no-op.
            _onClick = onClick;
        }

        public void OnClansButton()
        {
            if ( _onClick != null )
            {
                _onClick();
            }
        }
    }
}
