/*
 * Shared setup for the model tests: one console log, an IO provider that gives no readers or
 * writers, the plain config, and default users started at a fixed time.
 */
using System;
using BelriNex.Model.Config;
using BelriNex.Model.User;
using Common.Nexus;
using GameServer;

namespace Game.Tests.Model
{
    /// <summary>
    /// Users made on the plain config, as the services hold them; the serialization providers
    /// hand out nothing, since these tests write no blocks.
    /// </summary>
    internal static class ModelWorld
    {
        /// <summary>
        /// A fixed UTC start makes every user's clock, and so every timer, the same on every run.
        /// </summary>
        public static readonly DateTime Start = new DateTime(2026, 1, 1, 12, 0, 0, DateTimeKind.Utc);
        public static readonly LogMaker.Factory Log = LogMaker.Console;
        public static readonly IVersionedIoProvider Io = new NoIo();

        public static Config MakeConfig()
        {
            return PlainConfig.Make(Log, (IIoProvider) Io);
        }

        public static User NewUser(Config config, int id = 1)
        {
            // The clock is set before MakeDefault, so the default city's timers count from Start.
            var user = new User(Log, new UserSerialization(Log, Io, false, false), config, new ObjectId(id));
            user.ResetNow(Start);
            user.MakeDefault(0, false);
            return user;
        }

        /// <summary>
        /// Every accessor returns null, so any code that needs one of these readers or writers gets
        /// none.
        /// </summary>
        private sealed class NoIo : IIoProvider, IVersionedIoProvider
        {
            public Action<ByteReader, T> GetReadUpdate<T>() { return null; }
            public Action<ByteWriter, T> GetWrite<T>() { return null; }
            public Func<ByteReader, T> GetReadVersioned<T>() { return null; }
            public Action<ByteReader, T> GetReadUpdateVersioned<T>() { return null; }
            public Action<ByteWriter, T> GetWriteVersioned<T>() { return null; }
        }
    }
}
