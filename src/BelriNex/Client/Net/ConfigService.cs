/*
 * Holds the client's current Config, fills it from local storage before enter and from server
 * pushes afterwards, and rebuilds battle configs whose hashes differ from the current ones.
 * PrepareEnter loads stored items through LoadConfig, swaps in any whose hash differs, and writes
 * each item's hash into the enter data, with 0 where nothing loaded. ConfigItem parses one pushed
 * item, saves its raw bytes to storage list 4, which LoadConfig later reads, and raises Updated.
 * MakeConfig and OldConfigs share _oldConfigs: an unknown hash is recorded as null and requested
 * from the server, and OldConfigs fills in the bytes when they arrive.
 */
using System;
using System.Collections.Generic;
using Common.Nexus;
using BelriNex.Common.Net;
using BelriNex.Common.Net.RPC;
using BelriNex.Model.Battle;
using BelriNex.Model.Config;
using Config = BelriNex.Model.Config.Config;

namespace BelriNex.Client.Net
{
    public class ConfigService : BaseService
    {
        private readonly ILogger _log;
        private Config _config;
        private readonly IIoProvider _ioProvider;
        private readonly IUser _user;
        /// <summary>
        /// Maps an item id and data hash to that item's raw bytes. A null value means the bytes
        /// were requested but have not arrived; OldConfigs replaces it with data keyed by its
        /// CRC32.
        /// </summary>
        private readonly Dictionary<KeyValuePair<ConfigItemId, uint>, byte[]> _oldConfigs = new Dictionary<KeyValuePair<ConfigItemId, uint>, byte[]>();

        internal ConfigService(Mediator mediator, IUser user)
            : base(mediator)
        {
            _user = user;
            _log = LogMaker.GetClassLogger(LogFactory, typeof(ConfigService));
            // The field must hold a value before Create is called on it, which sets it up with the
            // log factory and the ConfigIo provider.
            _config = default(Config);
            _ioProvider = new ConfigIo();
            _config.Create(LogFactory, _ioProvider);
        }

        /// <summary>
        /// Returns null while any battle config hash is unknown or still awaiting data. Example:
        /// hash H differs from the current item and is not in _oldConfigs, so (item, H) is stored
        /// as null, one OldConfig request is queued and null is returned; once OldConfigs stores
        /// bytes under H, a later call parses them into the returned config.
        /// </summary>
        internal Config? MakeConfig(uint[] configHashes) {
            Config config = Config;
            List<OldConfig> oldConfigs = null;
            List<KeyValuePair<ConfigItemId, byte[]>> items = null;
            bool allEqual = false;
            for (int i = 0; i != BattleSummaryUtils.BattleConfigs.Length; ++i)
            {
                ConfigItemId configItemId = BattleSummaryUtils.BattleConfigs[i];
                int index = (int)configItemId;
                // configHashes is indexed by ConfigItemId value, so it must cover every id listed
                // in BattleConfigs.
                uint hash = configHashes[index];
                var key = new KeyValuePair<ConfigItemId, uint>(configItemId, hash);
                // Items whose hash matches the current config need no replacement and are skipped.
                if (hash != config[configItemId].DataHash) {
                    byte[] value;
                    if (_oldConfigs.TryGetValue(key, out value)) {
                        if (value != null) {
                            if (items == null) {
                                items = new List<KeyValuePair<ConfigItemId, byte[]>>();
                            }
                            items.Add(new KeyValuePair<ConfigItemId, byte[]>(configItemId, value));
                        } else {
                            // A null entry means the bytes were already requested; setting
                            // allEqual here forces a null result until they arrive.
                            allEqual = true;
                        }
                    } else {
                        // Null marks the request as sent, so a later call with the same hash does
                        // not ask again.
                        _oldConfigs.Add(key, null);
                        if (oldConfigs == null) {
                            oldConfigs = new List<OldConfig>();
                        }
                        oldConfigs.Add(new OldConfig {Item = configItemId, Hash = hash, Sign = config[configItemId].Sign});
                        allEqual = true;
                    }
                }
            }
            if (oldConfigs != null) {
                // All newly missing items go to the server together in one call.
                _user.OldConfigs(oldConfigs);
            }
            if (!allEqual) {
                if (items != null)
                {
                    foreach (var item in items)
                    {
                        ConfigItem cfg = Config.Create(item.Key, LogFactory, _ioProvider);
                        using (ByteReader br = ThisThread.Reader(item.Value))
                        {
                            cfg.InitFromBinary(br);
                        }
                        config[item.Key] = cfg;
                    }
                }
                return config;
            }
            return null;
        }
        
        internal void PrepareEnter(ref EnterData data)
        {
            // Indexed by ConfigItemId value; a null slot means nothing valid was stored for that
            // id.
            ConfigItem[] updated = LoadConfig();
            bool loaded = true;
            data.ConfigHashes = new uint[updated.Length];
            for (int i = 0; i != updated.Length; ++i)
            {
                ConfigItem item = updated[i];
                if (item != null)
                {
                    data.ConfigHashes[i] = item.DataHash;
                    // Only items whose stored hash differs from the current one replace it and
                    // raise Updated.
                    if (item.DataHash != Config[item.Id].DataHash)
                    {
                        _config[item.Id] = item;
                        NotifyListeners(item.Id);
                    }
                }
                else
                {
                    loaded = false;
                    // A zero hash marks an item with no stored copy, and any such item makes
                    // Loaded false.
                    data.ConfigHashes[i] = 0;
                }
            }
            Loaded = loaded;
        }

        internal void ConfigItem(ConfigItemId id, ByteView data)
        {
            _log.Info("HandleConfigItem({0})", id);
            ConfigItem configItem = Config.Create(id, LogFactory, _ioProvider);
            using (ByteReader br = ThisThread.Reader(data))
            {
                // An item that fails to parse is logged with its bytes and dropped; the current
                // config, storage and listeners stay as they were.
                if (!configItem.InitFromBinary(br))
                {
                    _log.Error("Invalid {0} received: {1}", id, Output.Bytes(data.Data));
                    return;
                }
                _config[id] = configItem;
                byte[] src = configItem.DataSource;
                // The raw source bytes go to storage list 4 under the item id, the same list
                // LoadConfig reads on the next PrepareEnter.
                Storage.ListAdd(4, (int)id, src, 0, src.Length);
                NotifyListeners(id);
            }
        }

        internal void OldConfigs(IList<KeyValuePair<ConfigItemId, byte[]>> items) {
            foreach (var item in items) {
                // Keyed by the CRC32 of the received bytes, which is what MakeConfig looks up with
                // the hashes it is given; a repeated key overwrites the earlier value.
                _oldConfigs[new KeyValuePair<ConfigItemId, uint>(item.Key, Hashing.Crc32(item.Value))] = item.Value;
            }
            // Copying the delegate before the null check keeps a handler removed in between from
            // causing a null call.
            Action action = OldConfigsUpdated;
            if (action != null) {
                action();
            }
        }
        
        private ConfigItem[] LoadConfig() {
            var updates = new ConfigItem[EnumUtils.MapSize<ConfigItemId>()];
            try
            {
                var br = new ByteReader();
                LocalStorage.IStorage storage = Storage;

                var configSources = new byte[updates.Length][];
                foreach (LocalStorage.ListItem item in storage.ListLoad(4)) {
                    // Ids outside the array are ignored; if an id appears twice, the last item
                    // loaded wins.
                    if (item.Id >= 0 && item.Id < configSources.Length) {
                        configSources[item.Id] = item.Data;
                    }
                }
                for (int i = 0; i != configSources.Length; ++i) {
                    if (configSources[i] == null) {
                        continue;
                    }
                    var cid = (ConfigItemId)i;
                    byte[] b = configSources[i];
                    br.Rebind(b);
                    ConfigItem cfg = Config.Create(cid, LogFactory, _ioProvider);
                    // Items that fail to parse leave their slot null, so PrepareEnter reports them
                    // as hash 0.
                    if (cfg.InitFromBinary(br)) {
                        updates[(int)cid] = cfg;
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception while reading storage is logged, and the array is still returned
                // with whatever slots were filled before it.
                _log.Warn(e, "Failed to load stored config: ");
            }
            return updates;
        }

        public event Action<ConfigItemId> Updated;
        public event Action OldConfigsUpdated;

        private void NotifyListeners(ConfigItemId item) {
            Action<ConfigItemId> action = Updated;
            if (action != null) {
                action(item);
            }
        }

        public Config Config { get { return _config; } }
        public bool Loaded { get; private set; }
    }
}
