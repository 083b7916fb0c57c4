/*
 * Deactivates its GameObject on enable once the configured quest is complete. The quest is looked
 * up once by lower-cased name, on the first enable that has a client, and its completion is
 * checked again on each enable.
 */
using BelriNex.Model.Config;
using UnityEngine;

namespace BelriNex.Unity.Game.Components.Pve
{
    public class PveDisableByQuest : MonoBehaviour
    {
        public string DisableByQuestName;

        private bool _inited;
        private Quest _quest;

        public void OnEnable()
        {
            // If the client is missing on the first enable, the lookup is retried on the next one.
            if (_inited == false && Share.Client != null)
            {
                _inited = true;
                if (!string.IsNullOrEmpty(DisableByQuestName))
                {
                    var cityConfig = Share.ConfigCity;
                    // An unknown or empty quest name leaves _quest null, so this component never
                    // disables the object.
                    if (cityConfig.Quest.HasQuest(DisableByQuestName.ToLowerInvariant()))
                    {
                        _quest = Share.ConfigCity.Quest[DisableByQuestName.ToLowerInvariant()];
                    }
                }
            }
            if (_quest != null && Share.Client != null)
            {
                if (Share.Quests.IsComplete(_quest.Id))
                {
                    gameObject.SetActive(false);
                }
            }
        }
    }
}
