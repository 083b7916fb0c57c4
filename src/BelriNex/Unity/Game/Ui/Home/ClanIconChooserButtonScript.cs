/*
 * Button for one clan icon choice that passes its Index to the action given by SetAction when
 * clicked, and does nothing if no action is set.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui.Home
{
    public class ClanIconChooserButtonScript : MonoBehaviour
    {
        public Image Back;
        public Image Icon;

        internal int Index { get; set; }
        private Action<int> _action;

        public void SetAction(Action<int> a)
        {
            _action = a;
        }

        public void OnClick()
        {
            if (_action != null) _action(Index);
        }
    }
}
