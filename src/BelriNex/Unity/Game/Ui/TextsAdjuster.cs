/*
 * Empty MonoBehaviour with no fields or methods of its own.
 */
using BelriNex.Unity.Game.Common;
using TMPro;
using Unity.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui {
	public class TextsAdjuster : MonoBehaviour {
	}
}
