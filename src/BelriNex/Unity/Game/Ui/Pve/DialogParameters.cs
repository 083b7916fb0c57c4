/*
 * Carries everything one PvE dialog needs as a mutable value: what is said and by whom, how it is
 * presented, an optional tip and reward, and the callbacks for the player's answer. Reset clears
 * it for reuse, leaving only the blink delay set, to DefaultWaitTillBlink.
 */
namespace BelriNex.Unity.Game.Ui.Pve
{
    using System;
    using UnityEngine;

    public struct DialogParameters
    {
        public string Npc;
        public string Text;

        public float DelayBeforeBlink;
        public bool Background;

        public string TipText;
        public Sprite TipIcon;
        public bool ShowTipIconBorder;

        public string Reward;

        public Action OnContinue;
        public Action OnApprove;
        public Action OnDecline;

        public void Reset()
        {
            Npc = null;
            Text = null;
            DelayBeforeBlink = DefaultWaitTillBlink;
            Background = false;
            TipText = null;
            TipIcon = null;
            ShowTipIconBorder = false;
            Reward = null;
            OnContinue = null;
            OnApprove = null;
            OnDecline = null;
        }

        public const float DefaultWaitTillBlink = 4f;
    }
}
