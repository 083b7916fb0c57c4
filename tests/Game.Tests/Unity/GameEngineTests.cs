/*
 * These tests cover the engine layer beneath the game: click routing from input to the top scene,
 * the scene stack, the object pool, the log wrapper's formatting and loading images from
 * resources. They press keys and move the mouse through the Input setters, advance Unity with
 * FrameLoop.Step, and call UiEngine.Update themselves. Each test destroys the objects it created.
 */
using System.Collections.Generic;
using Common.Nexus;
using Unity.GameEngine;
using Unity.ImageLoader;
using Unity.Utils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;
using Touch = Unity.GameEngine.Touch;

namespace Game.Tests.Unity
{
    public class GameEngineTests
    {
        /// <summary>
        /// An empty component that gives ImageManager a MonoBehaviour to run on.
        /// </summary>
        class Host : MonoBehaviour { }

        /// <summary>
        /// A scene that counts its Init calls and returns whatever input state the Input delegate
        /// gives, so a test can observe what reaches the scene.
        /// </summary>
        class TestScene : SceneBase
        {
            public int Inits;
            public System.Func<IInputState> Input = () => null;
            public TestScene(string name) : base(name) { }
            protected override void Init() => Inits++;
            protected override IInputState CreateInputState(IList<Touch> touches) => Input();
        }

        /// <summary>
        /// The press and the release fall in separate frames, and engine.Update runs after each, so
        /// the engine sees the button go down and then up.
        /// </summary>
        static void Click(UiEngine engine, Vector2 at)
        {
            UnityEngine.Input.mousePosition = at;
            UnityEngine.Input.SetKey(KeyCode.Mouse0, true);
            FrameLoop.Step();
            engine.Update();
            UnityEngine.Input.SetKey(KeyCode.Mouse0, false);
            FrameLoop.Step();
            engine.Update();
        }

        [Fact]
        public void AClickReachesTheTopSceneUnlessItStartsOverTheUi()
        {
            var root = new GameObject("ui");
            var canvas = root.AddComponent<UiCanvas>();
            var events = root.AddComponent<EventSystem>();
            var freezePrefab = new GameObject("FreezeLayer");
            freezePrefab.AddComponent<FreezeLayer>();
            var engine = new UiEngine(LogMaker.Console, canvas, events, name => name == "FreezeLayer" ? freezePrefab : null, false);
            var clicks = 0;
            // InputStateOnUp calls the delegate on release, so each completed click adds one.
            engine.Scenes.Push(new TestScene("Home") { Input = () => new InputStateOnUp(() => clicks++) });

            Click(engine, new Vector2(10, 10));
            Assert.Equal(1, clicks);

            // Once a raycaster and an image under the base UI layer exist, the same click starts
            // over UI, and the count must stay at 1.
            root.AddComponent<GraphicRaycaster>();
            var button = new GameObject("button").AddComponent<Image>();
            button.transform.SetParent(canvas.BaseUiLayer, false);
            Click(engine, new Vector2(10, 10));
            Assert.Equal(1, clicks);

            Object.DestroyImmediate(root);
            Object.DestroyImmediate(freezePrefab);
        }

        [Fact]
        public void TheSceneStackShowsOnlyTheTopSceneAndItsLayers()
        {
            var scenes = new Scenes(null);
            var home = new TestScene("Home");
            var shop = new TestScene("Shop");
            var layer = new GameObject("home layer");
            scenes.Push(home);
            home.RegisterLayer(layer);
            // A layer registered to the top scene is active.
            Assert.True(layer.activeSelf);

            scenes.Push(shop);
            Assert.Same(shop, scenes.TopScene);
            Assert.False(home.Active);
            Assert.False(layer.activeSelf);
            Assert.True(shop.Active);

            shop.Close();
            Assert.Same(home, scenes.TopScene);
            Assert.True(home.Active);
            Assert.True(layer.activeSelf);
            // Returning to home reactivates it without calling Init again.
            Assert.Equal(1, home.Inits);
            Assert.False(shop.OnStack);
            Object.DestroyImmediate(layer);
        }

        [Fact]
        public void PopTillKeepsTheSceneUnlessAskedToRemoveItToo()
        {
            var scenes = new Scenes(null);
            var a = new TestScene("A");
            var b = new TestScene("B");
            var c = new TestScene("C");
            scenes.Push(a);
            scenes.Push(b);
            scenes.Push(c);

            // Without the flag, the stack is popped down to b and b stays on top.
            scenes.PopTill(b);
            Assert.Same(b, scenes.TopScene);
            Assert.True(b.Active);
            Assert.False(c.Active);

            // With the flag, b itself is removed too, leaving a on top.
            scenes.PopTill(b, true);
            Assert.Same(a, scenes.TopScene);
            Assert.True(a.Active);
        }

        [Fact]
        public void ThePoolHandsOutAnObjectAndTakesItBack()
        {
            var home = new GameObject("pool").transform;
            var prefab = new GameObject("coin");
            var pools = new PoolManager(home);
            // The pool is created holding one instance of the prefab.
            var coins = pools.CreatePool(prefab, 1);
            Assert.Equal(1, coins.GetPoolSize());

            var coin = coins.GetFromPool();
            var list = new GameObject("list").transform;
            coin.transform.SetParent(list);
            Assert.True(coin.activeSelf);
            Assert.Equal(0, coins.GetPoolSize());

            // Children of list that came from the pool go back inactive under the pool's root, and
            // the same instance is handed out again.
            pools.AllChildrenToPool(list, true);
            Assert.False(coin.activeSelf);
            Assert.Same(home, coin.transform.parent);
            Assert.Same(coin, coins.GetFromPool());

            // what the pool never handed out is destroyed, not kept
            var stranger = new GameObject("stranger");
            pools.ReturnToPool(stranger, false, true);
            // Object.Destroy is deferred, so the stranger is gone only after a frame.
            FrameLoop.Step();
            Assert.True(stranger == null);
            Object.DestroyImmediate(home.gameObject);
            Object.DestroyImmediate(list.gameObject);
            Object.DestroyImmediate(prefab);
        }

        [Fact]
        public void TheGameLogWritesAPlainMessageWithBracesAsItIsAndTheExceptionGivenWithArguments()
        {
            var written = new List<string>();
            // Only lines starting with the logger's name are kept, because other code may log
            // during the test.
            Application.LogCallback logged = (text, stack, type) => { if (text.StartsWith("Ledger")) written.Add(text); };
            var log = UnityLog.Factory(LogLevel.Info)("Ledger");
            Application.logMessageReceived += logged;
            try
            {
                // Without arguments, the braces are written as they are and not read as a format
                // string.
                log.Info("loaded {\"gold\": 5}");
                // With arguments, the message is formatted and then followed by ": " and the
                // exception's text.
                log.Error(new System.InvalidOperationException("socket closed"), "send {0} failed", 7);
            }
            finally
            {
                Application.logMessageReceived -= logged;
            }
            Assert.Equal("Ledger: loaded {\"gold\": 5}", written[0]);
            Assert.StartsWith("Ledger: send 7 failed: System.InvalidOperationException: socket closed", written[1]);
        }

        [Fact]
        public void TheImageManagerPlacesAResourceSpriteIntoAnImage()
        {
            var sprite = Sprite.Create(new Texture2D(8, 8), new Rect(0, 0, 8, 8), new Vector2(0.5f, 0.5f));
            Resources.Register("Icons/star", sprite);
            var host = new GameObject("loader").AddComponent<Host>();
            var manager = new ImageManager(host, _ => true);
            var image = new GameObject("icon").AddComponent<Image>();
            image.color = Color.red;
            var loaded = false;

            manager.LoadImageForContainer("Icons/star", image, () => loaded = true);
            // While loading, the image is made fully transparent; its own color returns once the
            // sprite is set.
            Assert.Equal(new Color(0, 0, 0, 0), image.color);
            // Up to three frames are allowed for the load callback to run.
            for (var i = 0; i < 3 && !loaded; i++)
                FrameLoop.Step();

            Assert.True(loaded);
            Assert.Same(sprite, image.sprite);
            Assert.Equal(Color.red, image.color);
            Object.DestroyImmediate(host.gameObject);
            Object.DestroyImmediate(image.gameObject);
        }
    }
}
