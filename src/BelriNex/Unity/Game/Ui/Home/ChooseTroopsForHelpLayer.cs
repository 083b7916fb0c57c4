/*
 * Lets the player donate units to a clan help request, either units the city already owns or units
 * paid for with resources. Set loads the request and UpdateContent rebuilds every pooled unit
 * panel from the current state. DonateUnit reserves capacity and sends the donation, and Callback
 * settles it when the server answers. The counters _needed, _donated and _donationsInProgress are
 * shared by these methods and change before the reply arrives. Closing is refused while any
 * donation request is still pending.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BelriNex.Model;
using BelriNex.Model.Clan;
using BelriNex.Model.Config;
using BelriNex.Model.Messages;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using BelriNex.Unity.Game.Common;
using TMPro;
using Unity.Localization;
using Unity.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui.Home
{
    public class ChooseTroopsForHelpLayer : UiLayerWithFrame
    {
        public TextMeshProUGUI RequestText;
        public Transform Content;
        public Transform SentContent;
        public GameObject NoUnits;
        public Button ChangeModeButton;
        public TextMeshProUGUI ChangeModeButtonText;
        public TextMeshProUGUI ToSendText;
        public Image ChangeModeButtonImage;
        public ScrollRect UnitsScroll;

        /// <summary>
        /// Id of the help request message, passed to SendHelp with every donation.
        /// </summary>
        private long _msgId;
        private int _donationsInProgress; // запросы к серверу еще не вернулись
        /// <summary>
        /// Donations this user has made to the request, seeded from the message; both the panel
        /// disabling and DonateUnit cap it at 5.
        /// </summary>
        private int _donated;
        /// <summary>
        /// Remaining capacity of the request in unit weight; for Total 20 and Used 12 it starts at
        /// 8.
        /// </summary>
        private int _needed;
        /// <summary>
        /// True lists purchasable units, false lists units the city already owns.
        /// </summary>
        private bool _sendForGems;
        /// <summary>
        /// Pairs of unit description id and count donated successfully while the layer shows this
        /// request; drawn under SentContent and cleared by Set.
        /// </summary>
        private readonly List<KeyValuePair<int, int>> _sent = new List<KeyValuePair<int, int>>();
        private bool _haveCloseAnimation = true;
        /// <summary>
        /// CloseWithoutAnimation flips the backing flag so this property reports false while the
        /// layer is deactivated.
        /// </summary>
        protected override bool HaveCloseAnimation { get { return _haveCloseAnimation; } }

        public void Set(global::Model.Messages.Message message)
        {
            Header.SetClose(Close);
            // Resets every per-request value so nothing from an earlier request carries over.
            _sent.Clear();
            _msgId = message.Id;
            _sendForGems = false;
            var body = (RequestHelpMessageBody)message.Body;
            _needed = body.Total - body.Used;
            _donationsInProgress = 0;
            _donated = body.CountDonations(Share.User.Id);
            RequestText.text = message.Header.Text;
            UpdateContent();
        }

        public void Close()
        {
            if (_donationsInProgress == 0)
            {
                Active = false;
            }
            else
            {
                MessageBoxLayer.Warning(LangUtils.Lang("MessageBox.ClanHelp.Wait"), false);
            }
        }

        public void CloseWithoutAnimation()
        {
            // Saves and restores the flag so only this one close skips the animation.
            var haveCloseAnimation = _haveCloseAnimation;
            _haveCloseAnimation = false;
            Active = false;
            _haveCloseAnimation = haveCloseAnimation;
        }

        public void OnChangeMode()
        {
            _sendForGems = !_sendForGems;
            UpdateContent();
            // The mode switch rebuilds the list, so the scroll is moved back to the start a frame
            // later.
            StartCoroutine(ScrollToStart());
        }

        private void UpdateContent()
        {
            // Every call returns all panels to the UI pool and rebuilds both lists from scratch,
            // so callers need no incremental updates.
            Share.Pools.UiPool.AllChildrenToPool(Content);
            Share.Pools.UiPool.AllChildrenToPool(SentContent);

            if (_sendForGems)
            {
                Config cfg = Share.ConfigCity;

                // In purchase mode every configured unit description is offered, except units
                // whose current upgrade level is 0.
                for (int i = 0, iCnt = cfg.Unit.Descriptions.Length; i < iCnt; i++)
                {
                    UnitDescription unitDesc = cfg.Unit.Descriptions[i];
                    int level = ShareUtils.GetCurrentUpgradeLevel(unitDesc);
                    if (level == 0) continue;

                    var obj = PoolUtils.GetFromUiPool(Share.PrefabLinks.UiLinks.UnitProductionPanelPrefab, 3);
                    var panel = obj.GetComponent<WeaponPanelScript>();
                    panel.Set(unitDesc.Type, unitDesc.Id, level, true).SetCount(0, false).SetIndex(unitDesc.Id);
                    // Panels are greyed out when the 5-donation limit is reached or the unit's
                    // weight exceeds the remaining capacity, e.g. weight 5 with _needed 3; the
                    // button is still wired, and DonateUnit repeats both checks.
                    if (_donated >= 5 || // Отправлено максимально
                        _needed < Share.ConfigCity.Unit[unitDesc.Id].Weight) // Не помещается другим игрокам в подарок
                    {
                        panel.SetDisabled();
                    }
                    var cost = Share.User.City.UnitCost(unitDesc.Id);
                    // A unit without a cost gets no click handler in this mode.
                    if (cost.HasValue)
                    {
                        panel.SetCost(cost.Value);
                        if (Share.City.Resources.CanPay(cost.Value))
                        {
                            panel.EnableButton(id => DonateUnit(id, true));
                        }
                        else
                        {
                            // When resources are short, the message box is given the donation as
                            // the action to run once the shortfall is dealt with.
                            panel.EnableButton(
                                id =>
                                    MessageBoxLayer.ShowNotEnough(cost.Value, () => DonateUnit(id, true)));
                        }
                    }

                    panel.gameObject.transform.SetParent(Content, false);
                }
                ChangeModeButtonText.text = LangUtils.Lang("TroopsForHelp.SendOwn");
            }
            else
            {
                // In own-units mode the panels list the city's produced units with their current
                // counts.
                foreach (ProducedWeapon producedWeapon in Share.City.Weapons[WeaponType.Unit])
                {
                    var obj = PoolUtils.GetFromUiPool(Share.PrefabLinks.UiLinks.UnitProductionPanelPrefab, 3);
                    var panel = obj.GetComponent<WeaponPanelScript>();
                    panel.Set(WeaponType.Unit, producedWeapon.DescriptionId,
                        Share.City.Research.UnitLevel(producedWeapon.DescriptionId), true).SetCount(producedWeapon.Count, true);
                    panel.SetIndex(producedWeapon.DescriptionId);
                    if (_donated >= 5 || // Отправлено максимально
                        _needed < Share.ConfigCity.Unit[producedWeapon.DescriptionId].Weight) // Не помещается другим игрокам в подарок
                    {
                        panel.SetDisabled();
                    }
                    panel.EnableButton(id => DonateUnit(id, false));

                    panel.gameObject.transform.SetParent(Content, false);
                }
                ChangeModeButtonText.text = LangUtils.Lang("TroopsForHelp.SendForGems");
            }
            ChangeModeButtonImage.gameObject.SetActive(!_sendForGems);
            // The empty hint reflects only the donation list, not the sent list.
            NoUnits.SetActive(Content.childCount == 0);

            ToSendText.text = LangUtils.Lang<int, int>("TroopsForHelp.ArmyLabel", _donated, 5);

            // Sent units are redrawn from _sent after every rebuild so successful donations stay
            // visible.
            foreach (var desc in _sent)
            {
                var obj = PoolUtils.GetFromUiPool(Share.PrefabLinks.UiLinks.UnitProductionPanelPrefab, 3);
                var panel = obj.GetComponent<WeaponPanelScript>();
                panel.Set(WeaponType.Unit, desc.Key,
                    Share.City.Research.UnitLevel(desc.Key), true).SetCount(desc.Value, true);
                panel.gameObject.transform.SetParent(SentContent, false);
            }
        }

        protected override void ActiveChanged(bool value)
        {
            base.ActiveChanged(value);

            if (value)
            {
                // The handler is added on activation and removed on deactivation, so only an
                // active layer reacts to unit changes and repeated openings do not stack
                // subscriptions.
                Share.City.Weapons.Changed += WeaponsChanged;
                UpdateContent();
                StartCoroutine(ScrollToStart());
            }
            else
            {
                Share.City.Weapons.Changed -= WeaponsChanged;
                // removing UI
                Share.Pools.UiPool.AllChildrenToPool(Content);
            }
        }

        private IEnumerator ScrollToStart()
        {
            // Waits one frame so the newly parented panels are laid out before the scroll position
            // is set.
            yield return null;
            UnitsScroll.horizontalNormalizedPosition = 0;
        }

        private void WeaponsChanged()
        {
            UpdateContent();
        }

        private void DonateUnit(int id, bool paid)
        {
            var desc = Share.ConfigCity.Unit[id];
            if (_donated >= 5) // check limit
            {
                MessageBoxLayer.Warning(LangUtils.Lang("MessageBox.ClanHelp.SentMax"), false);
            }
            else if (desc.Weight > _needed) // check capacity for sending
            {
                MessageBoxLayer.Warning(LangUtils.Lang("MessageBox.ClanHelp.NoSpaceOther"), true);
            }
            else
            {
                // Capacity and counters change before the server answers; with _needed 8 and
                // weight 5 it drops to 3, and the rebuild right after disables units that no
                // longer fit.
                _needed = _needed - desc.Weight;
                _donationsInProgress++;
                _donated++;
                // Callback receives the reply and the description id, and either undoes or records
                // this donation.
                Share.Client.Clan.SendHelp(_msgId, desc, paid, Callback);
                UpdateContent();
            }
        }

        private void Callback(ClanReply reply, int descId)
        {
            // On failure the reserved weight is returned and the donation count is restored.
            if (reply != ClanReply.Success)
            {
                _needed = _needed + Share.ConfigCity.Unit[descId].Weight; // undo substraction
                if (reply == ClanReply.NoSpace)
                {
                    // NoSpace means the server has less room than assumed, so capacity is capped
                    // just below this unit's weight; with weight 5 and 8 restored, _needed becomes
                    // 4 and units weighing 5 or more are disabled.
                    _needed = Math.Min(_needed, Share.ConfigCity.Unit[descId].Weight - 1);
                    MessageBoxLayer.Warning(LangUtils.Lang("MessageBox.ClanHelp.NoSpaceOther"), true);
                }
                else
                {
                    MessageBoxLayer.Warning(LangUtils.Lang("MessageBox.ClanHelp.SendFail"), true);
                }

                _donated--;
            }
            else
            {
                var found = false;
                // Success adds one to the matching entry in _sent, or adds a new entry with count
                // 1.
                for (int i = 0; i < _sent.Count; i++)
                {
                    var desc = _sent[i];
                    if (desc.Key == descId)
                    {
                        _sent[i] = new KeyValuePair<int, int>(descId, _sent[i].Value + 1);
                        found = true;
                    }
                }
                if (!found)
                {
                    _sent.Add(new KeyValuePair<int, int>(descId, 1));
                }
            }
            // Both paths finish the pending request and rebuild, and closing is allowed again once
            // the count reaches 0.
            _donationsInProgress--;
            UpdateContent();
        }

        protected override void BackButtonPressed()
        {
            // While requests are pending the back button is ignored silently, whereas Close shows
            // a warning.
            if (_donationsInProgress == 0)
            {
                base.BackButtonPressed();
            }
        }
    }
}
