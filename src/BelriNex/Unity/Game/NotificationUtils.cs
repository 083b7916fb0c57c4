/*
 * Registers the device or social account for server-side push notifications and turns notification
 * records into localized text. Two flags must both be set before anything is sent: _idReady, from
 * a registration id or from platforms that need none, and _serverReady, from SetupNotifications.
 * CheckReady then builds platform-specific data and sends it once per user, retrying every three
 * seconds until the client session is active. Text picks a localization key by notification type
 * and fills it from city data.
 */
using System;
using System.Text;
using Common.Net;
using Common.Nexus;
using Common.Objects;
using BelriNex.Model;
using BelriNex.Model.Config;
using BelriNex.Model.Pve;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using Unity.GameEngine;
using Unity.Localization;
using UnityEngine;
using UTNotifications;

namespace BelriNex.Unity.Game
{
    public static class NotificationUtils
    {
        /// <summary>
        /// Set by SetupNotifications and never cleared here.
        /// </summary>
        private static bool _serverReady;

        /// <summary>
        /// Set when a registration id arrives, by InitHerald, or at InitLocal on platforms that get
        /// no registration callback.
        /// </summary>
        private static bool _idReady;

        /// <summary>
        /// Stops a second send for the same user; SetupNotifications clears it when the user
        /// changes.
        /// </summary>
        private static bool _done;

        /// <summary>
        /// Used as the push token on Android, Amazon and iOS; stays null until OnRegistrationId
        /// runs.
        /// </summary>
        private static string _registrationId;

        /// <summary>
        /// The user the last setup belonged to; compared in SetupNotifications to tell when _done
        /// must be reset.
        /// </summary>
        private static ObjectId _prevUserId;

        public static void InitLocal()
        {
            // Only these store platforms outside the editor get a registration id callback, so
            // every other case marks the id ready at once.
            if (!global::Unity.Utils.Platform.Editor && (GamePlatform.Google || GamePlatform.Ios || GamePlatform.Amazon || GamePlatform.Samsung))
            {
                Manager.Instance.OnSendRegistrationId += OnRegistrationId;
                Manager.Instance.OnNotificationClicked += OnNotificationClicked;
            }
            else
            {
                _idReady = true;
            }
            // Initialize runs on every platform after the handlers are attached; HideAll then
            // clears any notifications currently shown.
            Manager.Instance.Initialize(false, 0, false);
            CheckEnabled();
            HideAll();
        }

        public static void CheckEnabled()
        {
        }

        /// <summary>
        /// Marks the id ready without any registration id.
        /// </summary>
        public static void InitHerald()
        {
            _idReady = true;
        }

        private static void OnNotificationClicked(ReceivedNotification notification)
        {
            // Reports the clicked notification's id to statistics.
            StatisticUtils.NotificationClicked(notification.id);
        }

        private static void OnRegistrationId(string providerName, string registrationId)
        {
            if (Share.IsDebug || Share.IsPre)
            {
                Debug.LogFormat("notifications reg id: {0}", registrationId);
            }
            // The id and the server setup can arrive in either order; CheckReady sends only once
            // both flags are set.
            _registrationId = registrationId;
            _idReady = true;
            CheckReady();
        }

        public static void SetupNotifications()
        {
            _serverReady = true;
            // A new user id resets _done, so the next CheckReady sends registration data for that
            // user as well.
            if (_prevUserId != Share.User.Id)
            {
                _done = false;
                _prevUserId = Share.User.Id;
            }
            if (Share.IsDebug || Share.IsPre)
            {
                Debug.LogFormat("setup notifications id ready={0}", _idReady);
            }
            CheckReady();
        }

        private static void CheckReady()
        {
            if (Share.IsDebug || Share.IsPre)
            {
                Debug.LogFormat("check ready notifications {0} {1} {2} {3}", !_done, _idReady, _serverReady, Share.Client.SessionActive);
            }
            // All three conditions must hold; if any is missing nothing happens here, and a later
            // OnRegistrationId or SetupNotifications call runs the check again.
            if (!_done && _idReady && _serverReady)
            {
                if (Share.Client.SessionActive)
                {
                    // _done is set before building the data, so a null result (editor or unlisted
                    // platform) also ends attempts for this user.
                    _done = true;
                    NotificationData? d = MakeNotificationData();
                    if (d != null)
                    {
                        Debug.Log("setup notifications");
                        Share.Client.Notification.Setup(d.Value);
                    }
                }
                else
                {
                    // With no active session the check is queued again in three seconds, and keeps
                    // repeating until the session is active.
                    Share.ClientContext.Enqueue(CheckReady, TimeSpan.FromSeconds(3));
                }
            }
        }

        public static NotificationData? MakeNotificationData()
        {
            // The editor never sends notification data.
            if (global::Unity.Utils.Platform.Editor)
            {
                return null;
            }
            // Registrations expire 30 days from the current UTC time and carry the current UI
            // language.
            var res = new NotificationData
            {
                Expires = DateTime.UtcNow + TimeSpan.FromDays(30),
                Lang = Lang.Instance.Language,
            };
            // Social platforms use the player's social id as token and a fixed label as device.
            if (GamePlatform.Vk)
            {
                res.Type = UserCredentialsType.Vk;
                res.Device = "VK";
                res.Token = Encoding.UTF8.GetBytes(Share.Socnet.MySocialId);
                return res;
            }
            if (GamePlatform.Ok)
            {
                res.Type = UserCredentialsType.Ok;
                res.Device = "OK";
                res.Token = Encoding.UTF8.GetBytes(Share.Socnet.MySocialId);
                return res;
            }
            if (GamePlatform.Gameroom)
            {
                res.Type = UserCredentialsType.Facebook;
                res.Device = "FB";
                res.Token = Encoding.UTF8.GetBytes(Share.Socnet.MySocialId);
                return res;
            }
            // Store platforms pair the device's unique id with the registration id; this relies on
            // _registrationId being set, which CheckReady guarantees only on the path where
            // OnRegistrationId set _idReady.
            if (GamePlatform.Google || GamePlatform.Samsung)
            {
                res.Type = UserCredentialsType.Android;
                res.Device = DeviceId.GetDeviceUniqueIdentifier();
                res.Token = Encoding.UTF8.GetBytes(_registrationId);
                return res;
            }
            if (GamePlatform.Amazon)
            {
                res.Type = UserCredentialsType.Amazon;
                res.Device = DeviceId.GetDeviceUniqueIdentifier();
                res.Token = Encoding.UTF8.GetBytes(_registrationId);
                return res;
            }
            if (GamePlatform.Ios)
            {
                res.Type = UserCredentialsType.AppStore;
                res.Device = DeviceId.GetDeviceUniqueIdentifier();
                res.Token = Encoding.UTF8.GetBytes(_registrationId);
                return res;
            }
            return null;
        }

        /// <summary>
        /// Extension that turns a notification into a localized message. The meaning of Id depends
        /// on the type: a building index for Worker, a weapon flag for WeaponReady, a PvePlayEvent
        /// for Pve, and a packed weapon type and level for Research.
        /// </summary>
        public static string Text(this INotification notification)
        {
            int descriptionId = notification.Id;
            NotificationType type = (NotificationType)notification.Type;
            switch (type)
            {
                case NotificationType.Worker:
                    {
                        Building building = Share.City.Buildings[descriptionId];
                        // Level 1 or higher means an upgrade to the next level, so a level 3
                        // building gives Push.Upgrade with 4; level 0 gives Push.Build.
                        return building.Level >= 1 ? "Push.Upgrade".Lang(ShareUtils.DisplayName(building.Description), building.Level + 1) : "Push.Build".Lang(ShareUtils.DisplayName(building.Description));
                    }
                case NotificationType.ArmyReady:
                    return "Push.ArmyReady".Lang();
                case NotificationType.Shield:
                    return "Push.Shield".Lang();
                case NotificationType.WeaponReady:
                    // An id of 1 means the army; any other id means spells.
                    return (descriptionId == 1 ? "Push.ArmyReady" : "Push.SpellsReady").Lang();
                case NotificationType.Obstacle:
                case NotificationType.Obstacle2:
                case NotificationType.Obstacle3:
                    return "Push.Obstacle".Lang();
                case NotificationType.ComeBack1:
                    return "Push.ComeBack1".Lang();
                case NotificationType.ComeBack2:
                    return "Push.ComeBack2".Lang();
                case NotificationType.ForgotToCompleteTutorial:
                    return "Push.ForgotToCompleteTutorial".Lang();
                case NotificationType.ForgotToProduceArmyAtHqLevel2:
                    return "Push.ForgotToProduceArmyAtHqLevel2".Lang();
                case NotificationType.ForgotToSendShipSailingAtHqLevel2:
                    return "Push.ForgotToSendShipSailingAtHqLevel2".Lang();
                case NotificationType.NewSeason:
                    return "Push.NewSeason".Lang();
                case NotificationType.Pve:
                    switch ((PvePlayEvent) descriptionId)
                    {
                        case PvePlayEvent.Explored:
                            return "Push.PveExplored".Lang();
                        case PvePlayEvent.CampaignFound:
                            return "Push.PveCampaignFound".Lang();
                        case PvePlayEvent.HoldFull:
                            return "Push.PveHoldFull".Lang();
                        case PvePlayEvent.Returned:
                            return "Push.PveReturned".Lang();
                        case PvePlayEvent.Idle:
                            return "Push.PveIdle".Lang();
                    }
                    // An unlisted pve event falls out of the switch and yields null.
                    break;
                case NotificationType.ClanWarEnd:
                    return "Push.ClanWarEnd".Lang();
                case NotificationType.ClanWarStart:
                case NotificationType.ClanWarStart2:
                case NotificationType.ClanWarStart3:
                case NotificationType.ClanWarStart4:
                    return "Push.ClanWarStart".Lang();
                case NotificationType.Research:
                    // The high 16 bits hold the weapon type and the low 16 bits the level, so an
                    // id of 0x00030005 gives type 3, level 5.
                    WeaponType wpType = (WeaponType)(descriptionId >> 16);
                    int wpLevel = descriptionId & 0xffff;
                    IWeaponDescription description = Share.ConfigCity.GetWeaponDescription(wpType, wpLevel);
                    return "Push.Weapon".Lang(ShareUtils.DisplayName(description), Share.City.Research.LearnedLevel(wpType, wpLevel) + 1);
            }
            // Types with no case here get null.
            return null;
        }

        public static void HideAll()
        {
            Manager.Instance.HideAllNotifications();
        }
    }
}
