/*
 * Keeps small per-player values in Unity PlayerPrefs. Most keys are a name with the current user's
 * id appended, so several accounts on one device keep separate values. Times are stored as whole
 * minutes since the user's registration and rebuilt by adding those minutes back. The offer id,
 * the offer start and the last seen HQ level are cached in static fields and loaded from
 * PlayerPrefs on first read. Share.User must be set before any keyed call.
 */
using System;
using BelriNex.Model;

namespace BelriNex.Unity.Game.Common {
    public static class UserLocalData {
        /// <summary>
        /// MinValue marks the cache as not loaded, and OfferLastStart reloads from PlayerPrefs
        /// while it holds that value.
        /// </summary>
        private static System.DateTime _offerLastStart = System.DateTime.MinValue;

        /// <summary>
        /// Null means not yet loaded. ResetOffer sets it to empty, which counts as loaded.
        /// </summary>
        private static string _offerLastId;

        /// <summary>
        /// Zero means not yet loaded from PlayerPrefs. After that, CheckHqUpgraded keeps it equal
        /// to the user's HqLevel.
        /// </summary>
        private static int _lastHq;

        private static System.DateTime _lastHqUpgradeTime;

        /// <summary>
        /// Runs the HQ level check first, so if the level differs from the last stored check the
        /// returned time is the current Share.User.Now.
        /// </summary>
        public static System.DateTime LastHqUpgradeTime() {
            CheckHqUpgraded();
            return _lastHqUpgradeTime;
        }

        private static string Key(PrefKeys key) {
            return Key(key.ToString());
        }

        private static string Key(string key) {
            // Appending Share.User.Id keeps the values of different accounts on one device apart.
            return key + Share.User.Id;
        }

        /// <summary>
        /// сохранить факт нажатия на кнопку задания
        /// </summary>
        /// <param name="questId"> код задания </param>
        public static void SaveQuestButtonClick(int questId) {
            UnityEngine.PlayerPrefs.SetInt(QuestButtonkKey(questId), 1);
        }

        /// <summary>
        /// проверить, было ли хотя бы раз нажата кнопка
        /// </summary>
        public static bool IsQuestButtonClicked(int questId) {
            return UnityEngine.PlayerPrefs.GetInt(QuestButtonkKey(questId), defaultValue: 0) > 0;
        }

        public static void ClearAllQuestButtonClicks(){
            // Works only in debug builds. It probes every quest id from 0 to 99999 because
            // PlayerPrefs cannot list its keys, so ids outside that range are left in place.
            if (Share.IsDebug) {
                var max = 100000;
                for (var i = 0; i < max; i++) {
                    var key = QuestButtonkKey(i);
                    if (UnityEngine.PlayerPrefs.HasKey(key)) {
                        UnityEngine.PlayerPrefs.DeleteKey(key);
                    }
                }
            }
        }

        private static string QuestButtonkKey(int questId) {
            // These keys carry no user id, so a recorded click is shared by every account on the
            // device.
            return $"QuestButton_{questId}";
        }

        public static void RegisterConstruction(int buildingIndex) {
            // Only the key's presence matters: HasRegisteredConstruction checks HasKey and
            // UnregisterConstruction deletes the key.
            UnityEngine.PlayerPrefs.SetInt(BldConstructionKey(buildingIndex), 1);
        }

        public static void UnregisterConstruction(int buildingIndex) {
            UnityEngine.PlayerPrefs.DeleteKey(BldConstructionKey(buildingIndex));
        }

        public static bool HasRegisteredConstruction(int buildingIndex) {
            return UnityEngine.PlayerPrefs.HasKey(BldConstructionKey(buildingIndex));
        }

        private static string BldConstructionKey(int buildingIndex) {
            return $"{Key(PrefKeys.ConstructionRegistry)}_{buildingIndex}";
        }

        public static int TipsClickCount {
            get {
                return UnityEngine.PlayerPrefs.GetInt(Key(PrefKeys.TipClicksCount));
            }
            set {
                UnityEngine.PlayerPrefs.SetInt(Key(PrefKeys.TipClicksCount), value);
            }
        }

        public static string LastOfferId() {
            if (_offerLastId == null) {
                _offerLastId = UnityEngine.PlayerPrefs.GetString(Key(PrefKeys.OfferLastId));
            }
            return _offerLastId;
        }

        public static void SetLastOffer(string code) {
            _offerLastId = code;
            UnityEngine.PlayerPrefs.SetString(Key(PrefKeys.OfferLastId), code);
        }

        public static DateTime OfferLastStart() {
            if (_offerLastStart == DateTime.MinValue) {
                // The loaded time is rounded down to whole minutes after registration, so it can
                // be up to a minute earlier than the value given to SetOfferLastStart.
                _offerLastStart = LoadTime(PrefKeys.OfferLastStart);
            }
            return _offerLastStart;
        }

        public static void SetOfferLastStart(DateTime time) {
            // Clearing the cache instead of storing the time makes the next read load the
            // minute-rounded saved value.
            _offerLastStart = DateTime.MinValue;
            SaveTime(PrefKeys.OfferLastStart, time);
        }

        public static void ResetOffer() {
            _offerLastId = string.Empty;
            UnityEngine.PlayerPrefs.SetString(Key(PrefKeys.OfferLastId), string.Empty);
        }

        public static void ArmyPickerVisitCounterIncrease() {
            string key = Key(PrefKeys.ArmyPickerVisit);
            int old = UnityEngine.PlayerPrefs.GetInt(key, 0);
            UnityEngine.PlayerPrefs.SetInt(key, old + 1);
        }

        public static int ArmyPickerVisitCounter() {
            string key = Key(PrefKeys.ArmyPickerVisit);
            return UnityEngine.PlayerPrefs.GetInt(key, 0);
        }

        private static void CheckHqUpgraded() {
            if (_lastHq == 0) {
                // On the first call both values come from PlayerPrefs. A missing level reads as 0,
                // so the comparison below treats any nonzero HqLevel as a change.
                _lastHq = UnityEngine.PlayerPrefs.GetInt(Key(PrefKeys.LastHqCheck));
                _lastHqUpgradeTime = LoadTime(PrefKeys.LastHqTime);
            }
            // Any change, up or down, counts as an upgrade. For example, a stored 3 with HqLevel 4
            // stores 4 and records Now as the upgrade time.
            if (_lastHq != Share.User.HqLevel) {
                _lastHq = Share.User.HqLevel;
                _lastHqUpgradeTime = Share.User.Now;
                UnityEngine.PlayerPrefs.SetInt(Key(PrefKeys.LastHqCheck), _lastHq);
                SaveTime(PrefKeys.LastHqTime, _lastHqUpgradeTime);
            }
        }

        private static void SaveTime(PrefKeys key, DateTime time) {
            // Stores whole minutes since registration, with the fraction dropped. A time 90.7
            // minutes after Registered is saved as 90 and read back as Registered plus 90 minutes.
            UnityEngine.PlayerPrefs.SetInt(Key(key), (int) (time - Share.User.Registered).TotalMinutes);
        }

        private static DateTime LoadTime(PrefKeys key) {
            // A missing key reads as 0, so the result is the registration time itself.
            return Share.User.Registered + TimeSpan.FromMinutes(UnityEngine.PlayerPrefs.GetInt(Key(key), defaultValue: 0));
        }

        private static void SetFlag(PrefKeys key, bool b) {
            UnityEngine.PlayerPrefs.SetInt(Key(key), b ? 1 : 0);
        }

        private static bool GetFlag(PrefKeys key) {
            return UnityEngine.PlayerPrefs.GetInt(Key(key), defaultValue: 0) != 0;
        }

        public static bool NoTips() {
            return false;
        }

        public static void SetShowLooseShield(bool value) {
            // True clears the DontShowLooseShield flag and false sets it, so the stored flag is
            // the inverse of the value passed in.
            if (value) {
                Clear(PrefKeys.DontShowLooseShield);
            } else {
                Set(PrefKeys.DontShowLooseShield);
            }
        }

        /// <summary>
        /// These are per-user extension methods on PrefKeys. Has tests only whether the key exists,
        /// so a key holding 0 still counts as set.
        /// </summary>
        public static void Set(this PrefKeys pref) {
            UnityEngine.PlayerPrefs.SetInt(Key(pref), 1);
        }

        public static void Clear(this PrefKeys pref) {
            UnityEngine.PlayerPrefs.DeleteKey(Key(pref));
        }

        public static bool Has(this PrefKeys pref) {
            return UnityEngine.PlayerPrefs.HasKey(Key(pref));
        }

        public static void SaveSplit(string key, bool value) {
            var keyUser = Key("split" + key);
            UnityEngine.PlayerPrefs.SetInt(keyUser, value ? 1 : 0);
        }

        public static void SaveSplit(string key, int value) {
            var keyUser = Key("split" + key);
            UnityEngine.PlayerPrefs.SetInt(keyUser, value);
        }

        public static bool? GetSplit(string key) {
            var keyUser = Key("split" + key);
            // The default of -1 marks an unset key and gives null. A stored 1 is true and any
            // other non-negative value is false.
            int value = UnityEngine.PlayerPrefs.GetInt(keyUser, defaultValue: -1);
            if (value < 0) return null;
            return value == 1;
        }

        public static int? GetSplitInt(string key) {
            var keyUser = Key("split" + key);
            int value = UnityEngine.PlayerPrefs.GetInt(keyUser, defaultValue: -1);
            // A negative number saved through SaveSplit(int) also reads back as null.
            if (value < 0) return null;
            return value;
        }
    }
}
