/*
 * Sets up a building icon's new marker and count label, returning itself so calls can be chained.
 */
using JetBrains.Annotations;
using BelriNex.Model.Config;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui
{
    public class BuildingIconScript : MonoBehaviour
    {
        public Image Icon;
        public TextMeshProUGUI Count;
        public TextMeshProUGUI New;

        [NotNull]
        public BuildingIconScript Set([NotNull]BuildingDescription bld, int count, bool isNew)
        {
            New.enabled = isNew;
            // Counts of 1 or less hide the label; a count of 3 shows as x3.
            if (count > 1)
            {
                Count.enabled = true;
                Count.text = "x" + count;
            }
            else
            {
                Count.enabled = false;
            }
            return this;
        }
    }
}
