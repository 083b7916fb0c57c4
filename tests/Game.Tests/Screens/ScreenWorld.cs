using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using BelriNex.Client.Net;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using BelriNex.Unity.Game;
using BelriNex.Unity.Game.Ui.Home;
using Client.Net;
using Common.Net;
using Common.Geometry;
using Common.Nexus;
using Common.Objects;
using LocalStorage;
using Unity.Statistics;
using Unity.GameEngine;
using UnityEngine;
using UnityEngine.EventSystems;
using Object = UnityEngine.Object;

namespace Game.Tests.Screens
{
    /// <summary>
    /// A player entered over TCP into the game-server stand-in, handed to the screens through
    /// Share as Main would; screens are built as their prefabs would be, blank objects in every
    /// serialized field.
    /// </summary>
    internal sealed class ScreenWorld : IDisposable
    {
        private readonly string _keyFile = Path.GetTempFileName();
        private readonly GameServer.Server _server;
        private readonly Context _context;
        private Main _main;
        private readonly string _dataFolder = Path.Combine(Path.GetTempPath(), "screens-" + Guid.NewGuid());
        private readonly List<Context> _others = new List<Context>();
        private readonly int _port;
        private readonly bool _newPlayer;
        private readonly GameMode _mode;

        public ScreenWorld() : this(false, false)
        {
        }

        private ScreenWorld(bool fromMain, bool newPlayer, GameMode mode = GameMode.Release)
        {
            _newPlayer = newPlayer;
            _mode = mode;
            File.Delete(_keyFile);
            _server = new GameServer.Server(_keyFile);
            var port = _port = _server.Start(0);
            if (fromMain)
            {
                // A fresh install: its own data folder.
                Application.persistentDataPath = _dataFolder;
                Application.logMessageReceived += Logged;
                Boot();
                return;
            }
            _context = new Context(port, GameServer.Server.PublicKey(_keyFile));
            Client = Enter(_context);
            SetShare("Client", Client);
            SetShare("Statistic", new StatisticClientEmpty());
            var canvas = new GameObject("UiCanvas").AddComponent<UiCanvas>();
            Fill(canvas, 0);
            SetShare("UiEngine", new UiEngine(LogMaker.Console, canvas, new GameObject("EventSystem").AddComponent<EventSystem>(), Prefab, false));
        }

        /// <summary>
        /// A layer's prefab found by its class name, as UiLinks finds it: a blank placeholder
        /// carrying that component.
        /// </summary>
        private static GameObject Prefab(string name)
        {
            if (!Prefabs.TryGetValue(name, out var prefab) || !prefab)
            {
                var type = typeof(Share).Assembly.GetTypes().First(t => t.Name == name && typeof(MonoBehaviour).IsAssignableFrom(t));
                prefab = new GameObject(name);
                prefab.SetActive(false);
                prefab.AddComponent<RectTransform>();
                Fill(prefab.AddComponent(type), 0);
                Prefabs[name] = prefab;
            }
            return prefab;
        }

        private static readonly Dictionary<string, GameObject> Prefabs = new Dictionary<string, GameObject>();

        /// <summary>
        /// The program as the player example starts it: Main against the server stand-in, on the
        /// frame loop, up to the home scene.
        /// </summary>
        public static ScreenWorld Home(GameMode mode = GameMode.Release) => new ScreenWorld(true, false, mode);

        /// <summary>
        /// The program started as Home does, for a new player: in the tutorial.
        /// </summary>
        public static ScreenWorld NewPlayer() => new ScreenWorld(true, true);

        public BelriNex.Client.Net.Client Client { get; private set; }

        /// <summary>
        /// The program quit as the player quits it at the end of a run, then started again on the
        /// same install.
        /// </summary>
        public void Restart()
        {
            FrameLoop.Quit();
            Boot();
        }

        // Main started as the player starts it, up to the home scene, on a first scene where
        // nothing an earlier run left runs in its frames, as a new process: no UI yet, not quitting.
        private void Boot()
        {
            foreach (var root in LiveRoots())
                Object.DestroyImmediate(root);
            SetShare("UiEngine", null);
            SetShare("ApplicationIsQuiting", false);
            // The info window keeps its panels in a static map, once a process as the program
            // boots; the next boot's window registers its own.
            var panels = (System.Collections.IDictionary)typeof(InfoAndRatingsLayer).GetField("Type2Panel", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            foreach (var type in panels.Keys.Cast<object>().Where(k => panels[k] != null).ToList())
                panels.Remove(type);
            var client = Share.Client;
            _main = Player.FirstScene.Create("127.0.0.1", _port, Player.FirstScene.RootKey(_keyFile));
            _main.GameMode = _mode;
            // A player past the tutorial, as the settings' debug button leaves one, from the enter on.
            if (!_newPlayer)
            {
                RunUntil(() => Share.Client != null && Share.Client != client);
                Share.Client.Entered += QuestsUtils.CompleteTutorialQuests;
            }
            RunUntil(() => Share.UiEngine?.Scenes.TopScene is HomeScene);
            Client = Share.Client;
        }

        /// <summary>
        /// The exceptions the booted program logged, thrown in a frame or caught where a service
        /// handles an event (logged as an error with the exception).
        /// </summary>
        public List<string> Exceptions { get; } = new List<string>();

        private void Logged(string text, string stack, LogType type)
        {
            if (type == LogType.Exception || type == LogType.Error && text.Contains("Exception"))
                lock (Exceptions) Exceptions.Add(text);
        }

        /// <summary>
        /// Another player entered into the same server stand-in, as from a second device; its
        /// events run as the world runs.
        /// </summary>
        public BelriNex.Client.Net.Client Another()
        {
            var context = new Context(_port, GameServer.Server.PublicKey(_keyFile));
            _others.Add(context);
            return Enter(context);
        }

        private BelriNex.Client.Net.Client Enter(Context context)
        {
            var client = new BelriNex.Client.Net.Client(context);
            var entered = false;
            client.Entered += () => entered = true;
            client.Enter();
            RunUntil(() => entered);
            return client;
        }

        /// <summary>
        /// A building built and finished at once, through the city service.
        /// </summary>
        public T Built<T>(int description) where T : Building
        {
            var building = Share.ConfigCity.Building[description];
            var cell = BuildingPlacementUtils.FindPlaceForNewBuilding(Share.City.Buildings, building, new FVector(20, 20), null).Value;
            Share.CityService.Build(building, cell, Rotation.R0);
            var built = (T)Share.City.Buildings[Share.City.Buildings.Count - 1];
            Share.CityService.ImmediateBuild(built.Worker().Owner.FindIndex(built));
            return built;
        }

        public void RunUntil(Func<bool> done)
        {
            if (_main == null)
            {
                _context.RunUntil(done);
                return;
            }
            var watch = Stopwatch.StartNew();
            while (!done() && watch.Elapsed < TimeSpan.FromSeconds(30))
            {
                FrameLoop.Step(1f / 30f);
                foreach (var other in _others)
                    other.RunDue();
                System.Threading.Thread.Sleep(5);
            }
        }

        public void Frames(int count) => RunUntil(() => --count < 0);

        /// <summary>
        /// Sound and music turned on on the home's settings screen, as its toggles do.
        /// </summary>
        public static void SoundAndMusicOn()
        {
            Share.PrimaryScenes.HomeScene.Layer.OnSettings();
            var settings = Object.FindObjectOfType<BelriNex.Unity.Game.Ui.SettingsLayer>();
            settings.Sound.isOn = settings.Music.isOn = true;
            settings.OnSoundChanged();
            settings.OnMusicChanged();
        }

        public static T Screen<T>() where T : Component
        {
            // On the canvas, as a layer is: under a parent, with a rect.
            var canvas = new GameObject("Canvas");
            canvas.AddComponent<RectTransform>();
            var screen = new GameObject(typeof(T).Name);
            screen.AddComponent<RectTransform>();
            screen.transform.SetParent(canvas.transform, false);
            var component = screen.AddComponent<T>();
            Fill(component, 0);
            return component;
        }

        public void Dispose()
        {
            // The run ends as the player ends it, and what Main built stops with the world, so no
            // frame of a later test runs it.
            if (_main != null)
            {
                FrameLoop.Quit();
                foreach (var root in LiveRoots())
                    Object.DestroyImmediate(root);
            }
            Application.logMessageReceived -= Logged;
            if (Directory.Exists(_dataFolder))
                Directory.Delete(_dataFolder, true);
            SetShare("Client", null);
            SetShare("UiEngine", null);
            _server.Stop();
            File.Delete(_keyFile);
        }

        // Every live root, those kept across scene loads (DontDestroyOnLoad) included, and the
        // scene's inactive roots (the player's prefabs, pools), which would pile up over the run.
        private static GameObject[] LiveRoots() => Object.FindObjectsOfType<Transform>().Select(t => t.root.gameObject)
            .Concat(UnityEngine.SceneManagement.SceneManager.GetActiveScene().GetRootGameObjects()).Distinct().ToArray();

        private static void SetShare(string property, object value)
        {
            typeof(Share).GetProperty(property).SetValue(null, value);
        }

        private static void Fill(Component component, int depth)
        {
            if (depth > 2)
                return;
            var fields = component.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(f => (f.IsPublic && !f.IsNotSerialized) || f.IsDefined(typeof(SerializeField)));
            foreach (var field in fields)
            {
                var type = field.FieldType;
                if (field.GetValue(component) != null || type.IsAbstract)
                    continue;
                if (type == typeof(GameObject))
                    field.SetValue(component, Child(component, field.Name));
                else if (typeof(Component).IsAssignableFrom(type))
                {
                    var child = Child(component, field.Name);
                    var value = child.GetComponent(type) ?? child.AddComponent(type);
                    Fill(value, depth + 1);
                    field.SetValue(component, value);
                }
                else if (type.IsArray && typeof(Object).IsAssignableFrom(type.GetElementType()))
                    field.SetValue(component, Array.CreateInstance(type.GetElementType(), 0));
            }
        }

        private static GameObject Child(Component parent, string name)
        {
            var child = new GameObject(name, typeof(RectTransform));
            child.transform.SetParent(parent.transform, false);
            return child;
        }

        private sealed class Context : IClientContext, IConnectorContext, INotificationContext, IStorage
        {
            private readonly Connector _connector;
            private readonly List<KeyValuePair<DateTime, Action>> _queue = new List<KeyValuePair<DateTime, Action>>();
            private readonly Dictionary<string, byte[]> _entries = new Dictionary<string, byte[]>();
            public event Action<IConnection> SendHandshake;

            public Context(int port, string rootKey)
            {
                RootKey = rootKey;
                _connector = new Connector(LogMaker.Console, new[] { "127.0.0.1" }, new[] { new KeyValuePair<int, string>(port, "tcp") }, this);
            }

            public string RootKey { get; }
            public int Platform => 0;
            public string DataFolder => Path.GetTempPath();
            // Each another player's own device, so that each is a player of its own.
            public string DeviceId { get; } = "device-screens " + Guid.NewGuid();
            public bool Local => false;
            public bool IsEditor => false;

            public void Enqueue(Action action, TimeSpan delay)
            {
                lock (_queue) _queue.Add(new KeyValuePair<DateTime, Action>(DateTime.UtcNow + delay, action));
            }

            public void RunUntil(Func<bool> done)
            {
                var watch = Stopwatch.StartNew();
                while (!done() && watch.Elapsed < TimeSpan.FromSeconds(20))
                {
                    Action next = null;
                    lock (_queue)
                    {
                        var index = _queue.FindIndex(p => p.Key <= DateTime.UtcNow);
                        if (index >= 0)
                        {
                            next = _queue[index].Value;
                            _queue.RemoveAt(index);
                        }
                    }
                    if (next != null) next(); else System.Threading.Thread.Sleep(5);
                }
            }

            public void RunDue()
            {
                var now = DateTime.UtcNow;
                KeyValuePair<DateTime, Action>[] due;
                lock (_queue)
                {
                    due = _queue.Where(p => p.Key <= now).ToArray();
                    _queue.RemoveAll(p => p.Key <= now);
                }
                foreach (var action in due)
                    action.Value();
            }

            public void Connect(string redirect, Action<IConnection, string, byte[]> callback) => _connector.Connect(c => SendHandshake?.Invoke(c), callback);
            public IConnection CreateConnection(Uri uri, Socket socket) => new ThreadedConnection(LogMaker.Console, socket);
            public byte[] ParseHandshake(ByteReader reader) => PacketProcessor.Parse(reader);
            public IStorage CreateStorage() => this;
            public INotificationContext CreateNotificationContext() => this;
            public LogMaker.Factory CreateLogFactory() => LogMaker.Console;
            public string Add(int id, DateTime when, string text) => text;
            public void Remove(int id) { }
            public string Render(INotification notification) => notification.ToString();
            public void Store(string entry, byte[] data, int offset, int count) => _entries[entry] = data.Skip(offset).Take(count).ToArray();
            public byte[] Load(string entry) => _entries.TryGetValue(entry, out var data) ? data : null;
            public void ListAdd(int list, long id, byte[] data, int offset, int count) { }
            public void ListDelete(int list, long id) { }
            public IEnumerable<ListItem> ListLoad(int list) => Enumerable.Empty<ListItem>();
        }
    }
}
