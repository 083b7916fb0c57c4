/*
 * Builds and switches scene backgrounds. Each BackgroundType has a prefab array that is
 * instantiated on first request under a per-type root inside one shared "Background" container;
 * later requests only toggle roots active. Within a root, children marked with
 * BackgroundLightNumber are shown or hidden by light number and HD mode. SwitchLight pairs lerp
 * components from two light setups by key and hands them to GlobalParamLerp to blend over a
 * duration, and SetSwitchPercent sets its progress. EnableBackground must run before HD callbacks,
 * SwitchLight or SetSwitchPercent, because they index _backgrounds.
 */
using System;
using System.Collections.Generic;
using Common.Nexus;
using Shaders.Params;
using UnityEngine;
using Unity.Utils;
using WELVALIO.Scripts.Params;

namespace BelriNex.Unity.Game
{
    public class BackgroundEnvironment : MonoBehaviour
    {
        [Header("Фон для базы")]
        public GameObject[] LinkPrefabs;
        [Header("Фон для PVP боя")]
        public GameObject[] PvpPrefabs;
        [Header("Фон для PVE боя")]
        public GameObject[] PvePrefabs;
        [Header("Фон для PVE карты")]
        public GameObject[] PveMapPrefabs;
        [Header("Фон для PVE артефакта")]
        public GameObject[] PveArtifactPrefabs;
        [Header("Фон для клан-войн")]
        public GameObject[] ClanWarsPrefabs;
        [Header("Фон для вступительного ролика")]
        public GameObject[] IntroPrefabs;
        [Header("Фон для хайполи юнитов")]
        public GameObject[] UnitsPrefabs;

        /// <summary>
        /// Values are used as indices into _backgrounds by their integer value, so the prefab
        /// switch in CreateBackground must cover each new value.
        /// </summary>
        public enum BackgroundType
        {
            None,
            Base,
            PvpBattle,
            PveBattle,
            PveMap,
            PveArtifact,
            ClanWar,
            Intro,

            HighpolyUnits,       // фон для хайполи юнитов
        }

        /// <summary>
        /// Created lazily by the first EnableBackground call, together with _backgrounds.
        /// </summary>
        private GameObject _container;
        private GameObject[] _backgrounds;
        /// <summary>
        /// The last enabled type and light number, kept so an HD change can reapply the lights.
        /// </summary>
        private BackgroundType _bgType;
        private int _lightNum;

        public void Init()
        {
            // Subscribes to HD changes; OnDestroy removes the handler.
            HdManager.HdChanged += OnHdChanged;
        }

        private void OnDestroy()
        {
            HdManager.HdChanged -= OnHdChanged;
        }

        private void OnHdChanged(bool hd, bool manual)
        {
            // For None the slot stays null because CreateBackground returns early, so nothing
            // happens.
            GameObject background = _backgrounds[(int)_bgType];
            if (background != null)
            {
                EnableLight(background.transform, _lightNum);
            }
        }

        /// <summary>
        /// Leaves only the requested root active. Example: with Base built, enabling PveMap at
        /// light 2 hides Base and builds PveMap with light 2.
        /// </summary>
        public void EnableBackground(BackgroundType bg, int lightNum = 0)
        {
            if (_container == null)
            {
                _container = new GameObject("Background");

                int bgSize = EnumUtils.MapSize<BackgroundType>();
                _backgrounds = new GameObject[bgSize];
            }

            foreach (var type in EnumUtils.Values<BackgroundType>())
            {

                var go = _backgrounds[(int)type];
                if (type == bg)
                {
                    if (go == null)
                    {
                        // A new background gets its lights in CreateBackground; an existing one
                        // has its lights reapplied before it is reactivated.
                        CreateBackground(type, lightNum);
                    }
                    else
                    {
                        EnableLight(go.transform, lightNum);
                        go.SetActive(true);
                    }
                }
                else if (go != null)
                {
                    go.SetActive(false);
                }
            }

            _bgType = bg;
            _lightNum = lightNum;
        }

        /// <summary>
        /// Children whose light number equals fromLightNum give the From side and those matching
        /// toLightNum give the To side. If both numbers are equal, only From is filled, so every
        /// key reports to=null.
        /// </summary>
        public void SwitchLight(BackgroundType bg, int fromLightNum, int toLightNum, float duration)
        {
            // проверки
            if ((_container == null)
                || (_backgrounds == null) || (_backgrounds[(int)bg] == null))
            {
                Debug.LogError("Undefined container for SwitchLight");
                return;
            }

            // индексируем
            Dictionary<string, LerpPair> dict = new Dictionary<string, LerpPair>(16);

            Transform container = _backgrounds[(int)bg].transform;
            int childCount = container.childCount;

            for (int i = 0; i < childCount; i++)
            {
                Transform child = container.GetChild(i);

                var envLightNum = child.GetComponent<BackgroundLightNumber>();
                if (envLightNum == null)
                    continue;

                var isFrom = envLightNum.LightNum == fromLightNum;
                var isTo = envLightNum.LightNum == toLightNum;
                if (isFrom || isTo)
                {
                    // Includes inactive objects, since one of the two light setups is normally
                    // hidden.
                    var childLerps = child.GetComponentsInChildren<IGlobalLightLerp>(true);
                    foreach (var childLerp in childLerps)
                    {
                        var key = childLerp.GetLightKey();
                        if (string.IsNullOrEmpty(key))
                            continue;

                        LerpPair pair;
                        if (!dict.TryGetValue(key, out pair))
                        {
                            pair = new LerpPair();
                        }

                        if (isFrom)
                        {
                            pair.From = childLerp;
                        }
                        else
                        {
                            pair.To = childLerp;
                        }

                        dict[key] = pair;
                    }
                }
            }

            string errors = string.Empty;

            {
                // Keys missing a side are skipped, which leaves null slots at the end of the
                // arrays, but any such key also adds an error, so the lerp is not started.
                var totalCount = dict.Count;
                if (totalCount == 0)
                {
                    errors = "count=0";
                }
                else
                {
                    // перебираем через цикл

                    IGlobalLightLerp[] fromLerps = new IGlobalLightLerp[totalCount];
                    IGlobalLightLerp[] toLerps = new IGlobalLightLerp[totalCount];
                    var idx = 0;
                    foreach (var keyPair in dict)
                    {
                        var lerpPair = keyPair.Value;

                        if (lerpPair.From == null || lerpPair.To == null)
                        {
                            errors += "[LightKey=" + keyPair.Key +
                                (lerpPair.From != null ? "" : " from=null") +
                                (lerpPair.To != null ? "" : " to=null") + "] ";

                            continue;
                        }

                        fromLerps[idx] = lerpPair.From;
                        toLerps[idx] = lerpPair.To;
                        idx += 1;
                    }

                    // The target lights are turned on immediately, even when errors occur.
                    EnableLight(container, toLightNum);
                    // The remembered light number changes only when the switched background is the
                    // current one.
                    if (bg == _bgType)
                    {
                        _lightNum = toLightNum;
                    }

                    // The blend starts only when every key has both a From and a To component.
                    if (String.IsNullOrEmpty(errors))
                    {
                        var bgObj = _backgrounds[(int)bg];
                        GlobalParamLerp.Start(bgObj, fromLerps, toLerps, duration);
                    }
                }

                if (!String.IsNullOrEmpty(errors))
                {
                    Debug.LogError("Error at SwitchLight " +
                        "bg=" + bg + " " +
                        "fromLightNum=" + fromLightNum + " " +
                        "toLightNum=" + toLightNum + " " +
                        "errors=" + errors);
                }
            }
        }

        /// <summary>
        /// Assumes the background was already built; its slot must not be null.
        /// </summary>
        public void SetSwitchPercent(BackgroundType bg, float percent)
        {
            GlobalParamLerp.SetPercent(_backgrounds[(int)bg], percent);
        }

        /// <summary>
        /// None builds nothing; every other value maps to its prefab array.
        /// </summary>
        private void CreateBackground(BackgroundType bg, int lightNum)
        {
            if (bg == BackgroundType.None) return;

            var bgRoot = new GameObject(bg.ToString());
            bgRoot.transform.SetParent(_container.transform, false);

            GameObject[] prefs;
            switch (bg)
            {
                case BackgroundType.Base: prefs = LinkPrefabs; break;
                case BackgroundType.PvpBattle: prefs = PvpPrefabs; break;
                case BackgroundType.PveBattle: prefs = PvePrefabs; break;
                case BackgroundType.PveMap: prefs = PveMapPrefabs; break;
                case BackgroundType.PveArtifact: prefs = PveArtifactPrefabs; break;
                case BackgroundType.ClanWar: prefs = ClanWarsPrefabs; break;
                case BackgroundType.Intro: prefs = IntroPrefabs; break;
                case BackgroundType.HighpolyUnits: prefs = UnitsPrefabs; break;
                default: throw new ArgumentOutOfRangeException("bg", bg, null);
            }

            var prefsContainer = bgRoot.transform;
            foreach (var pref in prefs)
            {
                if (pref == null)
                {
                    Debug.LogError("Instantiate null at background type=" + bg);
                    continue;
                }

                // The prefab is deactivated before cloning so the clone starts inactive until
                // EnableLight decides its state; the prefab's own active flag is then restored.
                var pact = pref.activeSelf;
                if (pact)
                {
                    pref.SetActive(false);
                }

                var obj = Instantiate(pref);
                obj.transform.SetParent(prefsContainer, false);
                pref.SetActive(pact);
            }

            EnableLight(prefsContainer, lightNum);

            _backgrounds[(int)bg] = bgRoot;
        }

        /// <summary>
        /// A child with no marker is always shown. A marked child is shown when it is AlwaysEnabled
        /// or matches lightNum, and only if HD is on or it is not OnlyHdMode. Example: LightNum 1
        /// with OnlyHdMode, asked for light 1 in SD, stays hidden.
        /// </summary>
        private void EnableLight(Transform container, int lightNum)
        {
            var isHd = HdManager.Hd;

            int childCount = container.childCount;

            for (int i = 0; i < childCount; i++)
            {
                var child = container.GetChild(i);

                var envLightNum = child.GetComponent<BackgroundLightNumber>();
                var enable = envLightNum == null || (
                    (envLightNum.AlwaysEnabled || envLightNum.LightNum == lightNum) &&
                    (isHd || !envLightNum.OnlyHdMode));

                // Only toggles on a change, avoiding redundant SetActive calls.
                if (child.gameObject.activeSelf != enable)
                {
                    child.gameObject.SetActive(enable);
                }
            }
        }

        /// <summary>
        /// The From and To components found under one light key.
        /// </summary>
        private class LerpPair
        {
            public IGlobalLightLerp From;
            public IGlobalLightLerp To;
        }
    }
}
