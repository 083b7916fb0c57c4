/*
 * Provides the shared client-side networking context: it builds Connectors for the configured
 * endpoints and port/protocol pairs, and it creates the socket connection for each URI scheme. It
 * also hands out a DBreeze-backed storage rooted in a per-scene data folder, and it serves as its
 * own notification context. Connect passes DoSendHandshake to the Connector, so the subclass's
 * SendHandshake handlers run for each connection. Scheduling (Enqueue) and notification text
 * (Render) are left to subclasses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using Client.Net;
using Common.Net;
using Unity;
using LocalStorage;
using UnityEngine;
using UnityEngine.SceneManagement;
using Common.Nexus;
using Common.Objects;
using Debug = UnityEngine.Debug;

namespace Unity.Net
{
    public abstract class ClientContextBase : IClientContextBase, INotificationContext, IConnectorContext
    {
        /// <summary>
        /// The same factory is given to every Connector, connection and storage created here.
        /// </summary>
        private readonly LogMaker.Factory _logFactory;
        private readonly Connector _connector;
        private readonly KeyValuePair<int, string>[] _portProtocolPairs;
        private readonly string[] _endPoints;
        private readonly bool _https;
        public string StoragePrefix = string.Empty;
        protected ClientContextBase(LogMaker.Factory logFactory,
            IEnumerable<string> endpoints,
            IEnumerable<KeyValuePair<int, string>> portProtocolPairs,
            bool https)
        {
            _logFactory = logFactory;
            _portProtocolPairs = portProtocolPairs.ToArray();
            _endPoints = endpoints.ToArray();
            _https = https;
            CreateStorageTime = DateTime.UtcNow;
            // Each active scene gets its own folder under Application.persistentDataPath, so scene
            // "Main" stores under persistentDataPath/Main.
            DataFolder = Path.Combine(Application.persistentDataPath, SceneManager.GetActiveScene().name);
            Loaded = true;
            // This must stay the last step, because CreateConnector reads _portProtocolPairs and
            // passes this to the Connector.
            _connector = CreateConnector(_endPoints);
        }
        public bool RequiresEnqueue { get { return true; } }

        public event Action<IConnection> SendHandshake;

        private void DoSendHandshake(IConnection connection)
        {
            // With no subscribers the handshake step sends nothing.
            if (SendHandshake != null)
                SendHandshake(connection);
        }

        byte[] IConnectorContext.ParseHandshake(ByteReader reader)
        {
            return PacketProcessor.Parse(reader);
        }

        void IClientContextBase.Connect(string redirect, Action<IConnection, string, byte[]> callback)
        {

            Connector connector = null;

            // A redirect builds a one-off Connector that targets only the redirect endpoint.
            // Without one, the shared connector over all configured endpoints is reused.
            if (redirect != null)
                connector = CreateConnector(new[] { redirect });
            else
                connector = _connector;

            connector.Connect(DoSendHandshake, callback);
        }

        LogMaker.Factory IClientContextBase.CreateLogFactory()
        {
            return _logFactory;
        }
        public virtual string Add(int id, DateTime @when, string text)
        {
            // These base versions only log an error; Add returns an empty string. Subclasses
            // override them to handle notifications.
            Debug.LogErrorFormat("Add({0}, {1})", @when, text);
            return string.Empty;
        }

        public virtual void Remove(int id)
        {
            Debug.LogErrorFormat("Remove({0})", id);
        }

        public virtual bool Local { get { return false; } }

        IConnection IConnectorContext.CreateConnection(Uri uri, Socket socket)
        {
            // "ws" wraps a plain threaded socket in a WebSocket connection. "wss" wraps a TLS
            // connection opened against uri.Host. Any other scheme uses the raw threaded socket.
            switch (uri.Scheme)
            {
                case "ws":
                    {
                        var tcpConnection = new ThreadedConnection(_logFactory, socket);
                        return new WebSocketConnection(_logFactory, tcpConnection, false, true);
                    }
                case "wss":
                    {
                        var tcpConnection = new SslConnection(_logFactory, uri.Host, socket);
                        return new WebSocketConnection(_logFactory, tcpConnection, false, true);
                    }
                default:
                    return new ThreadedConnection(_logFactory, socket);
            }
        }

        private Connector CreateConnector(IEnumerable<string> endpoints)
        {
            return new Connector(_logFactory, endpoints, _portProtocolPairs, this);
        }

        public abstract void Enqueue(Action action, TimeSpan delay);

        public abstract string Render(INotification notification);

        public DateTime CreateStorageTime { get; private set; }

        public string DeviceId { get { return null; } }
        public string DataFolder { get; private set; }
        public bool Loaded { get; private set; }

        public IStorage CreateStorage()
        {
            // A null prefix is logged but does not stop creation; the storage is still built with
            // it.
            if (StoragePrefix == null)
            {
                Debug.LogError("CreateStorage w/o prefix");
            }

            Debug.Log("DBreezeStorage() at " + DataFolder);
            return new DBreezeStorage(_logFactory, DataFolder, StoragePrefix);
        }
        public INotificationContext CreateNotificationContext()
        {
            // The context itself implements INotificationContext, so it returns itself.
            return this;
        }

        public void ResetNotLoadedStorage()
        {
        }

        public virtual void Update()
        {
        }
    }
}
