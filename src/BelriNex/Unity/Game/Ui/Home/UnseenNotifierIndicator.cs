using TMPro;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui.Home
{
    /// <summary>
    /// Badge with the number of things the player has not seen yet; hidden at zero.
    /// </summary>
    public class UnseenNotifierIndicator : MonoBehaviour
    {
        public TextMeshProUGUI CountText;

        public void SetCount(int count)
        {
            if (CountText != null)
            {
                CountText.text = count.ToString();
            }
            gameObject.SetActive(count > 0);
        }
    }
}
