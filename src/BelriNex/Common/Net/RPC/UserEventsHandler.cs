/*
 * Decodes incoming user-event commands from a byte payload and forwards each one to an IUserEvents
 * implementation, reporting the outcome through an IReplyWaiter. ObjectCommand reads a 7-bit
 * encoded command number, looks it up in a static sixteen-slot routing table and hands the same
 * reader to the matching static handler. Each handler then reads a 32-bit hash, rejects the call
 * unless it equals that handler's constant or zero, reads its arguments in wire order, calls the
 * implementation and replies Processed(null). Every handler catches exceptions itself and turns
 * them into Failed replies, so the implementation and logger given to the constructor are the only
 * per-instance state.
 */
using Common.Net;
using Common.Nexus;
using BelriNex.Model.Config;
using BelriNex.Model.User;
using System;
using System.Collections.Generic;

namespace BelriNex.Common.Net.RPC
{
    /// <summary>
    /// Implements ICommandHandler so a dispatcher can pass it raw command payloads; one instance
    /// always forwards to the single IUserEvents target it was built with.
    /// </summary>
    public sealed class UserEventsHandler : global::Common.Net.ICommandHandler
    {
        /// <summary>
        /// Receives every decoded event; assigned only in the constructor and passed to whichever
        /// static handler ObjectCommand selects.
        /// </summary>
        private IUserEvents _impl;
        /// <summary>
        /// Used by ObjectCommand for unknown commands and passed to the handlers, which log hash
        /// mismatches and unexpected exceptions as errors and InvokationException failures at info
        /// level.
        /// </summary>
        private global::Common.Nexus.ILogger _log;

        /// <summary>
        /// Stores both references as given, with no null checks; a null impl shows up only when a
        /// handler calls it, where the resulting exception is reported as Unexpected.
        /// </summary>
        public UserEventsHandler(IUserEvents impl, global::Common.Nexus.ILogger log)
        {
            _impl = impl;
            _log = log;
        }

        /// <summary>
        /// Factory that builds a new handler exactly as the constructor does; nothing is cached, so
        /// each call gives a separate instance.
        /// </summary>
        public static UserEventsHandler Instantiate(IUserEvents impl, global::Common.Nexus.ILogger log)
        {
            return new UserEventsHandler(impl, log);
        }

        /// <summary>
        /// Payload after the command number: uint32 hash, a 7-bit encoded ConfigItemId, then a byte
        /// view read by ByteViewUtils. The enum cast accepts any integer, including ones with no
        /// named ConfigItemId member.
        /// </summary>
        private static void ConfigItem(IUserEvents impl__, global::Common.Nexus.ILogger log__, IReplyWaiter waiter__, ByteReader data__)
        {
            try
            {
                // The hash is read before any argument, so a mismatch stops processing with the
                // rest of the payload unread.
                uint hash = data__.ReadUInt32();
                // Zero passes the check as well as this command's own constant; for example
                // 3269618778 or 0 continue, while 5 produces a WrongHash reply and the method
                // returns without calling the implementation.
                if (hash != 3269618778u && hash != 0u)
                {
                    log__.Error("ConfigItem bad hash 3269618778 expected, but {0} received", hash);
                    waiter__.Failed(InvokationResult.WrongHash, "Wrong hash");
                    return;
                }
                ConfigItemId item = (ConfigItemId)data__.Read7BitEncodedInt();
                ByteView data = ByteViewUtils.ReadByteView(data__);
                // Arguments must be read in the order the sender wrote them; a read out of order
                // would shift every later field.
                impl__.ConfigItem(item, data);
                // The reply carries null; nothing from the implementation call is passed back to
                // the caller.
                waiter__.Processed(null);
            }
            catch (InvokationException ex)
            {
                // An InvokationException is treated as a reported failure rather than a fault:
                // it's logged at info level and its own Result and Message become the failure
                // reply.
                log__.Info("ConfigItem failed: {0}", ex);
                waiter__.Failed(ex.Result, ex.Message);
            }
            catch (Exception ex)
            {
                // Any other exception, whether from reading the payload or from the
                // implementation, is logged as an error and answered with the generic Unexpected
                // result, so its message never reaches the caller.
                log__.Error(ex, "ConfigItem failure");
                waiter__.Failed(InvokationResult.Unexpected, "Unexpected exception");
            }
        }

        /// <summary>
        /// Reads, in order, a DateTime, a TimeSpan, a 7-bit encoded int, a bool and a byte view,
        /// and passes them to the implementation in that same order.
        /// </summary>
        private static void City(IUserEvents impl__, global::Common.Nexus.ILogger log__, IReplyWaiter waiter__, ByteReader data__)
        {
            try
            {
                uint hash = data__.ReadUInt32();
                if (hash != 2342578427u && hash != 0u)
                {
                    log__.Error("City bad hash 2342578427 expected, but {0} received", hash);
                    waiter__.Failed(InvokationResult.WrongHash, "Wrong hash");
                    return;
                }
                DateTime next = ByteReaderUtils.ReadDateTime(data__);
                TimeSpan duration = ByteReaderUtils.ReadTimeSpan(data__);
                // A 7-bit encoded int takes as many bytes as its value needs, so the fields after
                // it have no fixed offset.
                int health = data__.Read7BitEncodedInt();
                bool incognito = ByteReaderUtils.ReadBool(data__);
                ByteView data = ByteViewUtils.ReadByteView(data__);
                impl__.City(next, duration, health, incognito, data);
                waiter__.Processed(null);
            }
            catch (InvokationException ex)
            {
                log__.Info("City failed: {0}", ex);
                waiter__.Failed(ex.Result, ex.Message);
            }
            catch (Exception ex)
            {
                log__.Error(ex, "City failure");
                waiter__.Failed(InvokationResult.Unexpected, "Unexpected exception");
            }
        }

        /// <summary>
        /// Payload is the hash followed by a list whose elements
        /// UserEventsIo.ReadKeyValuePairDateTimeString decodes as date and text pairs; the list is
        /// handed to the implementation as read.
        /// </summary>
        private static void News(IUserEvents impl__, global::Common.Nexus.ILogger log__, IReplyWaiter waiter__, ByteReader data__)
        {
            try
            {
                uint hash = data__.ReadUInt32();
                if (hash != 2360450230u && hash != 0u)
                {
                    log__.Error("News bad hash 2360450230 expected, but {0} received", hash);
                    waiter__.Failed(InvokationResult.WrongHash, "Wrong hash");
                    return;
                }
                IList<KeyValuePair<DateTime, string>> news = ByteReaderUtils.ReadList<KeyValuePair<DateTime, string>>(data__, UserEventsIo.ReadKeyValuePairDateTimeString);
                impl__.News(news);
                waiter__.Processed(null);
            }
            catch (InvokationException ex)
            {
                log__.Info("News failed: {0}", ex);
                waiter__.Failed(ex.Result, ex.Message);
            }
            catch (Exception ex)
            {
                log__.Error(ex, "News failure");
                waiter__.Failed(InvokationResult.Unexpected, "Unexpected exception");
            }
        }

        /// <summary>
        /// Carries no arguments: after the hash check it only signals the implementation, and any
        /// bytes after the hash are left unread.
        /// </summary>
        private static void Entered(IUserEvents impl__, global::Common.Nexus.ILogger log__, IReplyWaiter waiter__, ByteReader data__)
        {
            try
            {
                uint hash = data__.ReadUInt32();
                if (hash != 3472063381u && hash != 0u)
                {
                    log__.Error("Entered bad hash 3472063381 expected, but {0} received", hash);
                    waiter__.Failed(InvokationResult.WrongHash, "Wrong hash");
                    return;
                }
                impl__.Entered();
                waiter__.Processed(null);
            }
            catch (InvokationException ex)
            {
                log__.Info("Entered failed: {0}", ex);
                waiter__.Failed(ex.Result, ex.Message);
            }
            catch (Exception ex)
            {
                log__.Error(ex, "Entered failure");
                waiter__.Failed(InvokationResult.Unexpected, "Unexpected exception");
            }
        }

        /// <summary>
        /// Reads a FailureReason as a 7-bit encoded int, then a TimeSpan for retryAfter; as with
        /// the other enum casts, reason numbers with no named member pass through unchanged.
        /// </summary>
        private static void EnterFailed(IUserEvents impl__, global::Common.Nexus.ILogger log__, IReplyWaiter waiter__, ByteReader data__)
        {
            try
            {
                uint hash = data__.ReadUInt32();
                if (hash != 2976275823u && hash != 0u)
                {
                    log__.Error("EnterFailed bad hash 2976275823 expected, but {0} received", hash);
                    waiter__.Failed(InvokationResult.WrongHash, "Wrong hash");
                    return;
                }
                FailureReason reason = (FailureReason)data__.Read7BitEncodedInt();
                TimeSpan retryAfter = ByteReaderUtils.ReadTimeSpan(data__);
                impl__.EnterFailed(reason, retryAfter);
                waiter__.Processed(null);
            }
            catch (InvokationException ex)
            {
                log__.Info("EnterFailed failed: {0}", ex);
                waiter__.Failed(ex.Result, ex.Message);
            }
            catch (Exception ex)
            {
                log__.Error(ex, "EnterFailed failure");
                waiter__.Failed(InvokationResult.Unexpected, "Unexpected exception");
            }
        }

        /// <summary>
        /// The payment is decoded by UserEventsIo.ReadPayment and followed by a bool, both read
        /// before the implementation is called.
        /// </summary>
        private static void Payment(IUserEvents impl__, global::Common.Nexus.ILogger log__, IReplyWaiter waiter__, ByteReader data__)
        {
            try
            {
                uint hash = data__.ReadUInt32();
                if (hash != 3772943881u && hash != 0u)
                {
                    log__.Error("Payment bad hash 3772943881 expected, but {0} received", hash);
                    waiter__.Failed(InvokationResult.WrongHash, "Wrong hash");
                    return;
                }
                global::BelriNex.Model.User.Payment payment = UserEventsIo.ReadPayment(data__);
                bool immediate = ByteReaderUtils.ReadBool(data__);
                impl__.Payment(payment, immediate);
                waiter__.Processed(null);
            }
            catch (InvokationException ex)
            {
                log__.Info("Payment failed: {0}", ex);
                waiter__.Failed(ex.Result, ex.Message);
            }
            catch (Exception ex)
            {
                log__.Error(ex, "Payment failure");
                waiter__.Failed(InvokationResult.Unexpected, "Unexpected exception");
            }
        }

        /// <summary>
        /// Reads three 7-bit encoded ints in a fixed order: player bounty, player experience,
        /// adversary experience. Since all three share a type, swapping two reads would silently
        /// swap the values instead of failing.
        /// </summary>
        private static void BattleFinished(IUserEvents impl__, global::Common.Nexus.ILogger log__, IReplyWaiter waiter__, ByteReader data__)
        {
            try
            {
                uint hash = data__.ReadUInt32();
                if (hash != 2748080103u && hash != 0u)
                {
                    log__.Error("BattleFinished bad hash 2748080103 expected, but {0} received", hash);
                    waiter__.Failed(InvokationResult.WrongHash, "Wrong hash");
                    return;
                }
                int playerBounty = data__.Read7BitEncodedInt();
                int playerExp = data__.Read7BitEncodedInt();
                int adversaryExp = data__.Read7BitEncodedInt();
                impl__.BattleFinished(playerBounty, playerExp, adversaryExp);
                waiter__.Processed(null);
            }
            catch (InvokationException ex)
            {
                log__.Info("BattleFinished failed: {0}", ex);
                waiter__.Failed(ex.Result, ex.Message);
            }
            catch (Exception ex)
            {
                log__.Error(ex, "BattleFinished failure");
                waiter__.Failed(InvokationResult.Unexpected, "Unexpected exception");
            }
        }

        /// <summary>
        /// Payload is a list of pairs decoded by
        /// UserEventsIo.ReadKeyValuePairConfigItemIdArrayByte, each pairing a ConfigItemId with a
        /// byte array.
        /// </summary>
        private static void OldConfigs(IUserEvents impl__, global::Common.Nexus.ILogger log__, IReplyWaiter waiter__, ByteReader data__)
        {
            try
            {
                uint hash = data__.ReadUInt32();
                if (hash != 925758916u && hash != 0u)
                {
                    log__.Error("OldConfigs bad hash 925758916 expected, but {0} received", hash);
                    waiter__.Failed(InvokationResult.WrongHash, "Wrong hash");
                    return;
                }
                IList<KeyValuePair<ConfigItemId, byte[]>> hashes = ByteReaderUtils.ReadList<KeyValuePair<ConfigItemId, byte[]>>(data__, UserEventsIo.ReadKeyValuePairConfigItemIdArrayByte);
                impl__.OldConfigs(hashes);
                waiter__.Processed(null);
            }
            catch (InvokationException ex)
            {
                log__.Info("OldConfigs failed: {0}", ex);
                waiter__.Failed(ex.Result, ex.Message);
            }
            catch (Exception ex)
            {
                log__.Error(ex, "OldConfigs failure");
                waiter__.Failed(InvokationResult.Unexpected, "Unexpected exception");
            }
        }

        /// <summary>
        /// Reads an AchievementId and a tier, both as 7-bit encoded ints. For example, command 9
        /// makes ObjectCommand pick this method; a hash of 0 passes, then the two ints are read and
        /// forwarded as achievement and tier.
        /// </summary>
        private static void Achieved(IUserEvents impl__, global::Common.Nexus.ILogger log__, IReplyWaiter waiter__, ByteReader data__)
        {
            try
            {
                uint hash = data__.ReadUInt32();
                if (hash != 1680626320u && hash != 0u)
                {
                    log__.Error("Achieved bad hash 1680626320 expected, but {0} received", hash);
                    waiter__.Failed(InvokationResult.WrongHash, "Wrong hash");
                    return;
                }
                AchievementId achievement = (AchievementId)data__.Read7BitEncodedInt();
                int tier = data__.Read7BitEncodedInt();
                impl__.Achieved(achievement, tier);
                waiter__.Processed(null);
            }
            catch (InvokationException ex)
            {
                log__.Info("Achieved failed: {0}", ex);
                waiter__.Failed(ex.Result, ex.Message);
            }
            catch (Exception ex)
            {
                log__.Error(ex, "Achieved failure");
                waiter__.Failed(InvokationResult.Unexpected, "Unexpected exception");
            }
        }

        /// <summary>
        /// workerId is read with ReadUInt32, a fixed four bytes, not the 7-bit encoding used for
        /// most other integers in this handler set.
        /// </summary>
        private static void PurchaseProcessed(IUserEvents impl__, global::Common.Nexus.ILogger log__, IReplyWaiter waiter__, ByteReader data__)
        {
            try
            {
                uint hash = data__.ReadUInt32();
                if (hash != 3915377560u && hash != 0u)
                {
                    log__.Error("PurchaseProcessed bad hash 3915377560 expected, but {0} received", hash);
                    waiter__.Failed(InvokationResult.WrongHash, "Wrong hash");
                    return;
                }
                uint workerId = data__.ReadUInt32();
                impl__.PurchaseProcessed(workerId);
                waiter__.Processed(null);
            }
            catch (InvokationException ex)
            {
                log__.Info("PurchaseProcessed failed: {0}", ex);
                waiter__.Failed(ex.Result, ex.Message);
            }
            catch (Exception ex)
            {
                log__.Error(ex, "PurchaseProcessed failure");
                waiter__.Failed(InvokationResult.Unexpected, "Unexpected exception");
            }
        }

        /// <summary>
        /// The counter uses Read7BitEncodedLong, so it can exceed the int range that limits
        /// Achieved's tier.
        /// </summary>
        private static void AchievementUpdated(IUserEvents impl__, global::Common.Nexus.ILogger log__, IReplyWaiter waiter__, ByteReader data__)
        {
            try
            {
                uint hash = data__.ReadUInt32();
                if (hash != 3968716244u && hash != 0u)
                {
                    log__.Error("AchievementUpdated bad hash 3968716244 expected, but {0} received", hash);
                    waiter__.Failed(InvokationResult.WrongHash, "Wrong hash");
                    return;
                }
                AchievementId achievement = (AchievementId)data__.Read7BitEncodedInt();
                long counter = data__.Read7BitEncodedLong();
                impl__.AchievementUpdated(achievement, counter);
                waiter__.Processed(null);
            }
            catch (InvokationException ex)
            {
                log__.Info("AchievementUpdated failed: {0}", ex);
                waiter__.Failed(ex.Result, ex.Message);
            }
            catch (Exception ex)
            {
                log__.Error(ex, "AchievementUpdated failure");
                waiter__.Failed(InvokationResult.Unexpected, "Unexpected exception");
            }
        }

        /// <summary>
        /// Same shape as AchievementUpdated but keyed by StatisticId: an enum number followed by a
        /// 7-bit encoded long counter.
        /// </summary>
        private static void StatisticsChanged(IUserEvents impl__, global::Common.Nexus.ILogger log__, IReplyWaiter waiter__, ByteReader data__)
        {
            try
            {
                uint hash = data__.ReadUInt32();
                if (hash != 3500921021u && hash != 0u)
                {
                    log__.Error("StatisticsChanged bad hash 3500921021 expected, but {0} received", hash);
                    waiter__.Failed(InvokationResult.WrongHash, "Wrong hash");
                    return;
                }
                StatisticId statistic = (StatisticId)data__.Read7BitEncodedInt();
                long counter = data__.Read7BitEncodedLong();
                impl__.StatisticsChanged(statistic, counter);
                waiter__.Processed(null);
            }
            catch (InvokationException ex)
            {
                log__.Info("StatisticsChanged failed: {0}", ex);
                waiter__.Failed(ex.Result, ex.Message);
            }
            catch (Exception ex)
            {
                log__.Error(ex, "StatisticsChanged failure");
                waiter__.Failed(InvokationResult.Unexpected, "Unexpected exception");
            }
        }

        /// <summary>
        /// Only a DateTime follows the hash, and it is passed to the implementation unchanged.
        /// </summary>
        private static void Shutdown(IUserEvents impl__, global::Common.Nexus.ILogger log__, IReplyWaiter waiter__, ByteReader data__)
        {
            try
            {
                uint hash = data__.ReadUInt32();
                if (hash != 624450204u && hash != 0u)
                {
                    log__.Error("Shutdown bad hash 624450204 expected, but {0} received", hash);
                    waiter__.Failed(InvokationResult.WrongHash, "Wrong hash");
                    return;
                }
                DateTime at = ByteReaderUtils.ReadDateTime(data__);
                impl__.Shutdown(at);
                waiter__.Processed(null);
            }
            catch (InvokationException ex)
            {
                log__.Info("Shutdown failed: {0}", ex);
                waiter__.Failed(ex.Result, ex.Message);
            }
            catch (Exception ex)
            {
                log__.Error(ex, "Shutdown failure");
                waiter__.Failed(InvokationResult.Unexpected, "Unexpected exception");
            }
        }

        /// <summary>
        /// The attack count is read before the reset time; the order of these two reads fixes the
        /// wire layout.
        /// </summary>
        private static void ClanWarAttacksChanged(IUserEvents impl__, global::Common.Nexus.ILogger log__, IReplyWaiter waiter__, ByteReader data__)
        {
            try
            {
                uint hash = data__.ReadUInt32();
                if (hash != 3096921919u && hash != 0u)
                {
                    log__.Error("ClanWarAttacksChanged bad hash 3096921919 expected, but {0} received", hash);
                    waiter__.Failed(InvokationResult.WrongHash, "Wrong hash");
                    return;
                }
                int attacks = data__.Read7BitEncodedInt();
                DateTime resetAt = ByteReaderUtils.ReadDateTime(data__);
                impl__.ClanWarAttacksChanged(attacks, resetAt);
                waiter__.Processed(null);
            }
            catch (InvokationException ex)
            {
                log__.Info("ClanWarAttacksChanged failed: {0}", ex);
                waiter__.Failed(ex.Result, ex.Message);
            }
            catch (Exception ex)
            {
                log__.Error(ex, "ClanWarAttacksChanged failure");
                waiter__.Failed(InvokationResult.Unexpected, "Unexpected exception");
            }
        }

        /// <summary>
        /// The reward is decoded by ClanWarRewardIo rather than UserEventsIo; whatever that reader
        /// consumes is the whole argument payload for this command.
        /// </summary>
        private static void ClanWarReward(IUserEvents impl__, global::Common.Nexus.ILogger log__, IReplyWaiter waiter__, ByteReader data__)
        {
            try
            {
                uint hash = data__.ReadUInt32();
                if (hash != 987514697u && hash != 0u)
                {
                    log__.Error("ClanWarReward bad hash 987514697 expected, but {0} received", hash);
                    waiter__.Failed(InvokationResult.WrongHash, "Wrong hash");
                    return;
                }
                global::BelriNex.Model.User.ClanWarReward reward = ClanWarRewardIo.ReadClanWarReward(data__);
                impl__.ClanWarReward(reward);
                waiter__.Processed(null);
            }
            catch (InvokationException ex)
            {
                log__.Info("ClanWarReward failed: {0}", ex);
                waiter__.Failed(ex.Result, ex.Message);
            }
            catch (Exception ex)
            {
                log__.Error(ex, "ClanWarReward failure");
                waiter__.Failed(InvokationResult.Unexpected, "Unexpected exception");
            }
        }

        /// <summary>
        /// Entry point for each incoming payload. It reads only the command number and leaves the
        /// hash and arguments to the chosen handler, so the reader must be positioned at the
        /// command number on entry.
        /// </summary>
        public void ObjectCommand(IReplyWaiter waiter, ByteReader data)
        {
            // A command number of 0, 16 or more, or a negative one is answered with a Failed call.
            int cmd = data.Read7BitEncodedInt();
            // The bounds tests come before the array access, so indexing never goes outside the
            // table; the null test catches slot 0, which has no handler.
            if (cmd < 0 || cmd >= RoutingTable.Length || RoutingTable[cmd] == null)
            {
                _log.Error("Unknown command {0} received", cmd);
                waiter.Failed(InvokationResult.Unexpected, "Unknown command");
                return;
            }
            RouterType handler = RoutingTable[cmd];
            // The instance's target and logger are passed in because the handlers are static and
            // shared by all instances through the table.
            handler(_impl, _log, waiter, data);
        }

        /// <summary>
        /// Common signature of all handlers, which lets them sit in one array; the interface and
        /// logger travel as arguments instead of being read from instance fields.
        /// </summary>
        public delegate void RouterType(IUserEvents iface, global::Common.Nexus.ILogger log, IReplyWaiter waiter, ByteReader data);

        /// <summary>
        /// Built once when the type is first used and shared by every instance; ObjectCommand
        /// indexes it directly with the command number.
        /// </summary>
        private static RouterType[] RoutingTable = CreateRouting();

        /// <summary>
        /// Slot 0 stays null and slots 1 to 15 map command numbers to handlers; for example,
        /// command 6 reaches Payment and command 15 reaches ClanWarReward. A new command needs a
        /// larger array here, since ObjectCommand rejects any number at or beyond the table's
        /// length.
        /// </summary>
        private static RouterType[] CreateRouting()
        {
            RouterType[] table = new RouterType[16];
            table[1] = ConfigItem;
            table[2] = City;
            table[3] = News;
            table[4] = Entered;
            table[5] = EnterFailed;
            table[6] = Payment;
            table[7] = BattleFinished;
            table[8] = OldConfigs;
            table[9] = Achieved;
            table[10] = PurchaseProcessed;
            table[11] = AchievementUpdated;
            table[12] = StatisticsChanged;
            table[13] = Shutdown;
            table[14] = ClanWarAttacksChanged;
            table[15] = ClanWarReward;
            return table;
        }
    }
}
