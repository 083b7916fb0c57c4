/*
 * Popup for choosing the UI language, opened next to a given object. The layer is created once and
 * reused: Init clones the template button for each known language name, each click sets the
 * matching language and hides the popup, and Show brings the popup to the front and aligns it with
 * the opener.
 */
namespace BelriNex.Unity.Game.Ui.Home
{
    using UnityEngine;
    using UnityEngine.UI;

    using TMPro;

    using global::Unity.GameEngine;
    using global::Unity.Localization;
    using global::Unity.Utils;

    public class LangMenuLayer : UiLayerBase
    {
        private static LangMenuLayer _instance;

        public GameObject Body;
        public GameObject Button;

        /// <summary>
        /// On the first call, creates the popup hidden and builds its buttons; every call then
        /// shows it at parent.
        /// </summary>
        public static void Open(GameObject parent)
        {
            if(_instance == null)
            {
                _instance = Share.UiLayerManager.InstantiateLayer<LangMenuLayer>(LayerUiMode.Popup);
                _instance.gameObject.SetActive(false);
                _instance.Init();
            }

            _instance.Show(parent);
        }

        private void Init()
        {
            var langs = global::Unity.Localization.Lang.Instance.KnownLangNames();

            var text = Button.GetComponentInChildren<TextMeshProUGUI>();
            text.text = langs[0];

            // The template button itself serves the first language, and clones for the rest are
            // added under the same parent.
            Button.GetComponent<Button>().onClick.AddListener(() => SetLang(0));


            for (int i = 1; i < langs.Length; ++i)
            {
                var obj = Instantiate(Button);
                
                text = obj.GetComponentInChildren<TextMeshProUGUI>();
                text.text = langs[i];
                
                obj.transform.SetParent(Button.transform.parent, false);

                // The loop variable i is shared by all iterations, so capturing it directly would
                // give every button langs.Length; the copy gives each handler its own index.
                var tmp = i;

                obj.GetComponent<Button>().onClick.AddListener(() => SetLang(tmp));
            }
        }
        
        void SetLang(int index)
        {
            Active = false;

            var lang = global::Unity.Localization.Lang.Instance;
            // Positions from KnownLangNames are used to index KnownLangs, so both must list the
            // languages in the same order.
            lang.Language = lang.KnownLangs()[index];
        }

        private void Show(GameObject parent)
        {
            gameObject.transform.SetAsLastSibling();
            Active = true;

            // Forces a layout pass so that the heights read in SetPosition are current after
            // activation.
            Canvas.ForceUpdateCanvases();

            SetPosition(parent);
        }

        private void SetPosition(GameObject parent)
        {
            var parTransform = parent.RectTransform();
            Vector2 position = parTransform.position;

            var bodyTransform = Body.RectTransform();
            var bodyHeight = Body.HeightWorld();
            var parHeight = parent.HeightWorld();

            // take in account pivot
            position.y -= (bodyHeight - parHeight) - (bodyTransform.pivot.y * bodyHeight - parTransform.pivot.y * parHeight);

            // The shift aligns the body's top edge with the parent's top edge for any pivots. For
            // example, with both pivots at 0.5, a body height of 300 and a parent height of 100, y
            // drops by 200 - (150 - 50) = 100, so the body's top sits at parent centre - 100 + 150
            // = parent centre + 50, which is the parent's top.
            bodyTransform.position = position;
        }

        public void OnClose()
        {
            Active = false;
        }
    }
}
