/*
 * Shows a popup listing the defences recorded while the player was away: each attacker, how long
 * ago it happened and the rating change, plus the summed change. Show keeps one static instance,
 * hides it and refills it through Init. The layer turns active only when the attacked image has
 * loaded. Close calls ActiveChanged(false), which handles pending offline payments and donations,
 * clears recent defences, reports statistics, unloads the image and calls the close callback, and
 * then destroys the layer.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using BelriNex.Model;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using BelriNex.Unity.Game.Ui.Home;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Unity.Localization;
using Unity.GameEngine;
using Unity.Social;
using Unity.Utils;

namespace BelriNex.Unity.Game.Ui {
public class AttackedGreetingsLayer : UiLayerWithFrame {
    public TextMeshProUGUI RatingChange;
    public GameObject ListElement;
    public GameObject List;

    public Image AttackedImage;

    /// <summary>
    /// Win and loss counts and the summed rating change of the listed defences; ClearContent zeroes
    /// them and they are reported on close.
    /// </summary>
    private int _wins;
    private int _looses;
    private int _total;

    private Action _onClose;

    /// <summary>
    /// Close destroys the layer and nulls this, so the next Show instantiates a fresh popup.
    /// </summary>
    private static AttackedGreetingsLayer _layer;

    public static void Show(OfflineEvents def, Action onClose) {
        if (_layer == null) {
            _layer = Share.UiLayerManager.InstantiateLayer<AttackedGreetingsLayer>(LayerUiMode.Popup);
        }

        // Stays hidden until the image-load callback in Init sets Active.
        _layer.gameObject.SetActive(false);
        _layer.Init(def, onClose);
    }

    public void Init(OfflineEvents def, Action onClose) {
        _onClose = onClose;
        Header.SetClose(Close);


        Share.ImageManager.LoadBaseAttackedSprite(AttackedImage, () => {
            // s/fix cases, when the panel just refuse to open
            Active = true;
        });

        // Keeps the oldest defence's age for the statistics call.
        TimeSpan longestAgo = TimeSpan.Zero;

        // Old rows and counters are cleared first, so a refill does not add to the previous
        // totals.
        ClearContent();
        foreach (var defence in def.Defences) {
            var element = Instantiate(ListElement);

            var userLabel = element.GetComponent<UserLabelScript>();
            var timeAgo = element.FindRecursive("TimeAgo").GetComponent<TextMeshProUGUI>();
            var ratingChange = element.FindRecursive("RatingChange").GetComponent<TextMeshProUGUI>();
            userLabel.SetUser(defence.Attacker, null, null);

            TimeSpan ago = Share.City.Now - defence.Time;
            if (ago > longestAgo) {
                longestAgo = ago;
            }
            timeAgo.text = TimeUtils.ToUIString_Ago(ago);
            // The format prints 5 as +5, -3 as -3 and zero as 0.
            ratingChange.text = defence.RatingChange.ToString("+#;-#;0");
            element.SetActive(true);
            element.transform.SetParent(List.transform, false);

            // Only a positive change counts as a win, so a change of 0 is counted in _looses.
            if (defence.RatingChange > 0) {
                _wins++;
            } else {
                _looses++;
            }
            _total += defence.RatingChange;
        }

        RatingChange.text = _total.ToString("+#;-#;0");

        StatisticUtils.Attacked(_wins, _looses, _total, longestAgo);
    }

    private void ClearContent() {
        // Counts down and stops before index 0, so List keeps its first child and only children
        // from index 1 up are destroyed.
        for (int i = List.transform.childCount; i-- > 1;) {
            Destroy(List.transform.GetChild(i).gameObject);
        }

        _total = _wins = _looses = 0;
    }

    public static void ClearOfflineActions() {
        // Each offline payment is reported with 0. Each received donation is passed to
        // HomeScene.HelpReceived with its unit config and level. The donation list may be null.
        foreach (var p in Share.User.OfflineEvents.Payments) {
            StatisticUtils.Payment(p, 0);
        }

        var donations = Share.User.OfflineEvents.ReceivedDonations;
        if (donations != null) {
            foreach (var donation in donations) {
                HomeScene.HelpReceived(donation.Donator, Share.ConfigCity.Unit[donation.Unit], donation.Level);
            }
        }

        Share.Client.City.ClearRecentDefences();
    }

    public void Close() {
        // Close handling runs before the object is destroyed; clearing the static afterwards lets
        // Show build a new layer.
        ActiveChanged(false);

        Destroy(gameObject);
        _layer = null;
    }

    protected override void ActiveChanged(bool value) {
        base.ActiveChanged(value);

        // Offline actions are handled only on deactivation, just before the close callback fires.
        if (!value) {
            ClearOfflineActions();
            StatisticUtils.AttackedClose(_wins, _looses, _total);
            Share.ImageManager.UnloadSpriteFromImage(AttackedImage, true, false, 0f);
        
            if (_onClose != null) {
                _onClose();
            }
        }
    }

    /// <returns>If is closed</returns>
    public static bool ForceClose() {
        // Returns true only when a layer exists and was active, after setting it inactive.
        if (_layer != null && _layer.Active) {
            _layer.Active = false;
            return true;
        }
        return false;
    }
}
}
