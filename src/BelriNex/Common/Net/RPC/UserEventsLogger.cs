/*
 * Records each IUserEvents call as one readable line in a string collection supplied by the
 * caller, for use as a trace sink such as a branch of UserEventsTee. Every method builds its text
 * in a fresh StringBuilder. The text starts with the interface and method name, then an optional
 * bracketed _id tag, then the arguments in parentheses separated by ", ". The finished string is
 * added to _feed once. DateTime arguments go through Output.AppendDateTime, lists through
 * Output.AppendEnumerable, and every other argument through StringBuilder.Append. The logger keeps
 * no other state, so lines appear in the feed in call order.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Common.Nexus;
using BelriNex.Model;
using BelriNex.Model.Config;
using BelriNex.Model.User;

namespace BelriNex.Common.Net.RPC
{
    public sealed class UserEventsLogger : IUserEvents
    {
        /// <summary>
        /// Destination for the formatted lines. This class only adds to it; reading and clearing it
        /// is left to whoever passed it in.
        /// </summary>
        private ICollection<String> _feed;
        /// <summary>
        /// Tag printed in brackets after the method name whenever its Empty is false. It is set
        /// only by the two-argument constructor and never changed afterwards.
        /// </summary>
        private ObjectId _id;

        public UserEventsLogger(ICollection<String> feed, ObjectId id)
        {
            _feed = feed;
            _id = id;
        }

        /// <summary>
        /// Leaves _id at its default value, so whether lines carry a tag depends on what that value
        /// reports for Empty.
        /// </summary>
        public UserEventsLogger(ICollection<String> feed)
        {
            _feed = feed;
        }

        /// <summary>
        /// Factory forms of the two constructors, with identical results.
        /// </summary>
        public static UserEventsLogger Instantiate(ICollection<String> feed, ObjectId id)
        {
            return new UserEventsLogger(feed, id);
        }

        public static UserEventsLogger Instantiate(ICollection<String> feed)
        {
            return new UserEventsLogger(feed);
        }

        public void ConfigItem(ConfigItemId id, global::Common.Nexus.ByteView dataSource)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("IUserEvents.ConfigItem");
            // The bracketed tag is written only for a non-empty _id. The same check opens every
            // method in this class.
            if (!(_id.Empty))
            {
                builder.Append("[");
                builder.Append(_id);
                builder.Append("]");
            }
            builder.Append("(");
            builder.Append(id);
            builder.Append(", ");
            // dataSource goes through StringBuilder.Append(object), so its text is whatever its
            // own ToString returns.
            builder.Append(dataSource);
            builder.Append(")");
            _feed.Add(builder.ToString());
        }

        public void City(DateTime time, TimeSpan delta, Int32 seed, Boolean debug, global::Common.Nexus.ByteView view)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("IUserEvents.City");
            if (!(_id.Empty))
            {
                builder.Append("[");
                builder.Append(_id);
                builder.Append("]");
            }
            builder.Append("(");
            // The same helper formats every DateTime in this class, here and in Shutdown and
            // ClanWarAttacksChanged, instead of the default DateTime.ToString.
            global::Common.Nexus.Output.AppendDateTime(builder, time);
            builder.Append(", ");
            // TimeSpan and bool use their default ToString. A five-second delta prints as
            // 00:00:05, and debug prints as True or False.
            builder.Append(delta);
            builder.Append(", ");
            builder.Append(seed);
            builder.Append(", ");
            builder.Append(debug);
            builder.Append(", ");
            builder.Append(view);
            builder.Append(")");
            _feed.Add(builder.ToString());
        }

        public void News(IList<KeyValuePair<DateTime, String>> items)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("IUserEvents.News");
            if (!(_id.Empty))
            {
                builder.Append("[");
                builder.Append(_id);
                builder.Append("]");
            }
            builder.Append("(");
            // The whole list is rendered inside a single pair of parentheses, so each call adds
            // exactly one line to the feed, whatever the list length.
            global::Common.Nexus.Output.AppendEnumerable(builder, items);
            builder.Append(")");
            _feed.Add(builder.ToString());
        }

        public void Entered()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("IUserEvents.Entered");
            if (!(_id.Empty))
            {
                builder.Append("[");
                builder.Append(_id);
                builder.Append("]");
            }
            // With no arguments the parentheses stay empty, giving IUserEvents.Entered() when
            // there is no tag.
            builder.Append("(");
            builder.Append(")");
            _feed.Add(builder.ToString());
        }

        public void EnterFailed(FailureReason reason, TimeSpan passed)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("IUserEvents.EnterFailed");
            if (!(_id.Empty))
            {
                builder.Append("[");
                builder.Append(_id);
                builder.Append("]");
            }
            builder.Append("(");
            // Enum values print by name when the value is defined and as a plain number otherwise.
            builder.Append(reason);
            builder.Append(", ");
            builder.Append(passed);
            builder.Append(")");
            _feed.Add(builder.ToString());
        }

        public void Payment(Payment payment, Boolean clanGifts)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("IUserEvents.Payment");
            if (!(_id.Empty))
            {
                builder.Append("[");
                builder.Append(_id);
                builder.Append("]");
            }
            builder.Append("(");
            // The payment prints through its own ToString, so which of its fields appear depends
            // on the Payment type.
            builder.Append(payment);
            builder.Append(", ");
            builder.Append(clanGifts);
            builder.Append(")");
            _feed.Add(builder.ToString());
        }

        public void BattleFinished(Int32 league, Int32 leagueIndex, Int32 rating)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("IUserEvents.BattleFinished");
            if (!(_id.Empty))
            {
                builder.Append("[");
                builder.Append(_id);
                builder.Append("]");
            }
            builder.Append("(");
            // Example: league 3, leagueIndex 1 and rating 1200 with an empty _id produce
            // IUserEvents.BattleFinished(3, 1, 1200).
            builder.Append(league);
            builder.Append(", ");
            builder.Append(leagueIndex);
            builder.Append(", ");
            builder.Append(rating);
            builder.Append(")");
            _feed.Add(builder.ToString());
        }

        public void OldConfigs(IList<KeyValuePair<ConfigItemId, Byte[]>> items)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("IUserEvents.OldConfigs");
            if (!(_id.Empty))
            {
                builder.Append("[");
                builder.Append(_id);
                builder.Append("]");
            }
            builder.Append("(");
            // Each pair carries a Byte[] value. How those arrays appear in the text is left
            // entirely to AppendEnumerable.
            global::Common.Nexus.Output.AppendEnumerable(builder, items);
            builder.Append(")");
            _feed.Add(builder.ToString());
        }

        public void Achieved(AchievementId achievementId, Int32 level)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("IUserEvents.Achieved");
            if (!(_id.Empty))
            {
                builder.Append("[");
                builder.Append(_id);
                builder.Append("]");
            }
            builder.Append("(");
            builder.Append(achievementId);
            builder.Append(", ");
            builder.Append(level);
            builder.Append(")");
            _feed.Add(builder.ToString());
        }

        public void PurchaseProcessed(UInt32 crc)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("IUserEvents.PurchaseProcessed");
            if (!(_id.Empty))
            {
                builder.Append("[");
                builder.Append(_id);
                builder.Append("]");
            }
            builder.Append("(");
            // The checksum prints as an unsigned decimal, so 4294967295 appears as is rather than
            // as -1.
            builder.Append(crc);
            builder.Append(")");
            _feed.Add(builder.ToString());
        }

        public void AchievementUpdated(AchievementId achievementId, Int64 value)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("IUserEvents.AchievementUpdated");
            if (!(_id.Empty))
            {
                builder.Append("[");
                builder.Append(_id);
                builder.Append("]");
            }
            builder.Append("(");
            builder.Append(achievementId);
            builder.Append(", ");
            builder.Append(value);
            builder.Append(")");
            _feed.Add(builder.ToString());
        }

        public void StatisticsChanged(StatisticId statistic, Int64 value)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("IUserEvents.StatisticsChanged");
            if (!(_id.Empty))
            {
                builder.Append("[");
                builder.Append(_id);
                builder.Append("]");
            }
            builder.Append("(");
            builder.Append(statistic);
            builder.Append(", ");
            builder.Append(value);
            builder.Append(")");
            _feed.Add(builder.ToString());
        }

        public void Shutdown(DateTime shutdown)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("IUserEvents.Shutdown");
            if (!(_id.Empty))
            {
                builder.Append("[");
                builder.Append(_id);
                builder.Append("]");
            }
            builder.Append("(");
            global::Common.Nexus.Output.AppendDateTime(builder, shutdown);
            builder.Append(")");
            _feed.Add(builder.ToString());
        }

        public void ClanWarAttacksChanged(Int32 attacks, DateTime warEnd)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("IUserEvents.ClanWarAttacksChanged");
            if (!(_id.Empty))
            {
                builder.Append("[");
                builder.Append(_id);
                builder.Append("]");
            }
            builder.Append("(");
            builder.Append(attacks);
            builder.Append(", ");
            // Arguments are written in signature order. attacks is written as a plain integer, and
            // warEnd goes through AppendDateTime like every other date here.
            global::Common.Nexus.Output.AppendDateTime(builder, warEnd);
            builder.Append(")");
            _feed.Add(builder.ToString());
        }

        public void ClanWarReward(ClanWarReward reward)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("IUserEvents.ClanWarReward");
            if (!(_id.Empty))
            {
                builder.Append("[");
                builder.Append(_id);
                builder.Append("]");
            }
            builder.Append("(");
            // reward is appended through its own ToString, as Payment is.
            builder.Append(reward);
            builder.Append(")");
            _feed.Add(builder.ToString());
        }

    }
}
