/*
 * Exposes a countdown timer component through a public field.
 */
using BelriNex.Unity.Game.Common;
using UnityEngine;

public class ChatMutedScript : MonoBehaviour
{
    public CountDownTimerScript Timer;
}
