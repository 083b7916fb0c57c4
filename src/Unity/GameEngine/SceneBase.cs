/*
 * Base for a scene that groups UI layer objects under a lazily created root and switches them with
 * the scene's active state. Setting Active calls OnActivated or OnDeactivated only on a change.
 * The first activation also runs the subclass Init once, after the layers were activated. Touches
 * go to an input state that the subclass creates when a touch begins; that state is dropped when
 * it returns false, on deactivation, and on entering or leaving the scene stack. Closing is
 * delegated to DoCloseAction, which the owner sets.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Unity.GameEngine
{
    /// <summary>Контейнер для управления лэяерами. Адаптер между сценой и ЮиЭнжин.</summary>
    public abstract class SceneBase
    {
        private bool _active;
        private GameObject _root;
        private bool _inited;
        /// <summary>
        /// Set by whoever manages the scene; while it is null, Close only logs an error.
        /// </summary>
        public Action<SceneBase> DoCloseAction;
        /// <summary>
        /// Registered layers: those with a UiLayerBase get scene callbacks, plain objects are
        /// toggled directly.
        /// </summary>
        private readonly List<GameObject> _layers = new List<GameObject>();

        /// <summary>Сцена - это контейнер для управления лэяерами.</summary>
        protected SceneBase(string name, BackingSceneMode backing = BackingSceneMode.Default)
        {
            Name = name;
            BackingStyle = backing;
            OnStack = false;
        }

        /// <summary>Параметры подложки сцены.</summary>
        public BackingSceneMode BackingStyle { get; private set; }

        /// <summary>Состояние ввода данных.</summary>
        public IInputState InputState { get; private set; }

        /// <summary>Тип сглаживания. Умолчательный пороизводится по значению backing.</summary>
        public virtual AntialiasingMode AntiAliasingMode {
            // Generate backing gets medium-quality antialiasing and every other mode gets none;
            // subclasses may override.
            get { return BackingStyle == BackingSceneMode.Generate ? AntialiasingMode.MediumQuality : AntialiasingMode.Off; }
        }

        /// <summary>Активна ли сцена.</summary>
        public bool Active
        {
            get { return _active; }
            internal set {
                // Assigning the current value does nothing, so activation callbacks never repeat.
                if (_active != value)
                {
                    _active = value;
                    if (value) OnActivated();
                    else OnDeactivated();
                }
            }
        }

        /// <summary>Сцена находится на стэке сцен?</summary>
        public bool OnStack { get; private set; }

        /// <summary>Контейнер (пустой объект) для сцены, содержит лэяеры.</summary>
        public GameObject Root
        {
            get
            {
                // Built unparented on first access, with the scene's current active state.
                if (_root == null)
                {
                    _root = new GameObject(Name);
                    _root.SetActive(Active);
                }
                return _root;
            }
        }

        /// <summary>Название сцены.</summary>
        public string Name { get; private set; }

        /// <summary>Комбайн.</summary>
        public UiEngine UiEngine { get; private set; }

        /// <summary>Комбайн.</summary>
        internal void SetEngine(UiEngine uiEngine)
        {
            UiEngine = uiEngine;
        }

        public virtual void Update()
        {
            // The input state ticks only while one exists; touches or SetInputState supply it.
            if (InputState != null)
                InputState.Update();
        }

        public virtual void Scroll(float scroll)
        {
        }

        public void OnTouch(IList<Touch> touches)
        {
            // hot-fix
            if (InputState == null)
            {
                // With no current input state, one is requested only when some touch is in the
                // Began phase; moved or ended touches alone are ignored.
                for (int index = 0; index < touches.Count; index++)
                {
                    if (touches[index].Phase == TouchPhase.Began)
                    {
                        InputState = CreateInputState(touches);
                        break;
                    }
                }
            }

            // A false result drops the state, so the next began touch creates a new one.
            if (InputState != null && !InputState.OnTouch(touches))
            {
                InputState = null;
            }
        }

        /// <summary>Закрыть сцену.</summary>
        public void Close()
        {
            if (DoCloseAction != null)
                DoCloseAction(this);
            else
                Debug.LogError("DoCloseAction is null for " + this);
        }

        public IInputState SetInputState(IInputState value)
        {
            InputState = value;
            return value;
        }

        protected abstract void Init();

        protected abstract IInputState CreateInputState(IList<Touch> touches);

        protected virtual void OnActivated()
        {
            // The root is toggled only if it already exists; Root builds it later with the current
            // active state.
            if (_root != null)
                _root.SetActive(true);

            ActivateLayers(true);

            if (!_inited)
            {
                // Init runs once, on the first activation, after the layers were told that the
                // scene is active.
                Init();
                _inited = true;
            }
        }

        protected virtual void OnDeactivated()
        {
            if (_root != null)
                _root.SetActive(false);

            ActivateLayers(false);
            // Any input in progress is abandoned on deactivation.
            InputState = null;
        }

        internal void ExitSceneStack()
        {
            OnStack = false;

            var count = _layers.Count;
            for (var index = 0; index < count; index++)
            {
                var layer = _layers[index].GetComponent<UiLayerBase>();
                if (layer != null)
                    layer.ExitSceneStack();
            }
            // On exit the layers are notified before the scene's own hook; on entry the hook runs
            // first.
            OnExitSceneStack();
            InputState = null;
        }

        internal void EnterSceneStack()
        {
            InputState = null;
            OnStack = true;
            OnEnterSceneStack();

            var count = _layers.Count;
            for (var index = 0; index < count; index++)
            {
                var layer = _layers[index].GetComponent<UiLayerBase>();
                if (layer != null)
                    layer.EnterSceneStack();
            }
        }

        protected virtual void OnExitSceneStack()
        {
        }

        protected virtual void OnEnterSceneStack()
        {
        }

        /// <summary>
        /// Регистрация лэяеров. Лэяеры активируются и деактивируются внутри сцены.
        /// Лэяеры сцен активируются и деактивируются при достижении сцены.
        /// Скрытие пустого лэяера (без работы) приводит к уменьшению нагрузки.
        /// </summary>
        public void RegisterLayer(GameObject layer, bool active = true)
        {
            if (!_layers.Contains(layer))
            {
                // Duplicates are ignored; the layer starts active only if both the scene and the
                // flag are active, and it is not reparented under Root.
                layer.SetActive(Active && active);
                _layers.Add(layer);
            }
        }

        public void UnregisterLayer(UiLayerBase layer)
        {
            // Matches by game object; only the list changes, and the object's active state is left
            // as it is.
            _layers.Remove(layer.gameObject);
        }

        public void RegisterLayer(UiLayerBase layer, bool active = true)
        {
            RegisterLayer(layer.gameObject, active);
            layer.AddedToScene(this);
        }

        protected GameObject CreateSubGameObject(string name, GameObject parent = null)
        {
            var go = new GameObject(name);
            // Without a parent the new object goes under Root, which creates Root if needed.
            if (parent == null)
                parent = Root;
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        public TLayer InstantiateLayer<TLayer>(UiLayerManager uiLayerManager, LayerUiMode mode = LayerUiMode.Base, bool active = true)
            where TLayer : UiLayerBase
        {
            // The layer manager creates the layer, which is then registered with the same active
            // flag.
            var result = uiLayerManager.InstantiateLayer<TLayer>(mode);
            RegisterLayer(result, active);

            return result;
        }

        protected void ActivateLayers(bool value)
        {
            var count = _layers.Count;
            for (var index = 0; index < count; index++)
            {
                var layer = _layers[index].GetComponent<UiLayerBase>();
                if (layer != null)
                {
                    if (value) layer.OnSceneActivated();
                    else layer.OnSceneDeactivated();
                }
                else
                {
                    _layers[index].SetActive(value);
                }
            }
        }

        internal void OnBackButton()
        {
            // While the engine's freezer reports frozen, the back button is ignored.
            if (UiEngine != null && UiEngine.Freezer.Freezed())
                return;
            BackButtonPressed();
        }

        protected virtual void BackButtonPressed()
        {
            // By default the back button closes the scene through DoCloseAction.
            Close();
        }

        public virtual bool NoWarnings(bool red)
        {
            return false;
        }
    }
}
