/*
 * Provides two ICity implementations whose methods all return void: CityTee repeats every call
 * onto two other ICity instances, and CityLogger turns every call into one line of text added to a
 * string collection that the caller supplies. Both accept any ICity where a target is expected, so
 * tees and loggers can be nested. For example, one tee can feed both a real sender and a logger,
 * or tees can be chained to reach more than two sinks. CityTee keeps no state beyond its two
 * targets and passes every argument through unchanged and in the same order. CityLogger shares its
 * collection by reference with its creator, who reads the recorded lines from it. Each line has
 * the form ICity.Name, then an optional bracketed id, then the arguments in parentheses separated
 * by ", ".
 */
using System;
using Common.Geometry;
using Common.Nexus;
using BelriNex.Model;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Model.User;

namespace BelriNex.Common.Net.RPC
{
	/// <summary>
	/// One-way remote procedure calls for City
	/// </summary>
	public sealed class CityTee : ICity
	{	
		/// <summary>
		/// First target. Every method calls this target before _pipe2, so it always sees each call
		/// first.
		/// </summary>
		private ICity _pipe1;
		/// <summary>
		/// Second target. It is reached only after the matching _pipe1 call returns normally. If
		/// _pipe1 throws, the exception propagates and _pipe2 never receives that call.
		/// </summary>
		private ICity _pipe2;
		
		/// <summary>
		/// Stores both targets as given and does not check them. A null target surfaces as a
		/// NullReferenceException at the first forwarded call, not here. Passing the same instance
		/// twice makes it receive every call twice, back to back.
		/// </summary>
		public CityTee(ICity pipe1, ICity pipe2)
		{
			_pipe1 = pipe1;
			_pipe2 = pipe2;
		}
		
		/// <summary>
		/// Static factory with the same effect as calling the constructor directly.
		/// </summary>
		public static CityTee Instantiate(
			ICity pipe1, 
			ICity pipe2)
		{
			return new CityTee(pipe1, pipe2);
		}
		
		/// <summary>
		/// Passes the same four values to both targets. If an argument is a reference type and
		/// _pipe1 changes that object, _pipe2 receives the changed object, because nothing is
		/// copied between the two calls.
		/// </summary>
		public void Build(
			CommandHeader header, 
			Int32 type, 
			FVector position, 
			Rotation rotation)
		{
			_pipe1.Build(header, type, position, rotation);
			_pipe2.Build(header, type, position, rotation);
		}
		
		/// <summary>
		/// Follows the same first-then-second pattern as Build. The position argument, named p
		/// here, is passed through unchanged.
		/// </summary>
		public void Move(
			CommandHeader header, 
			Int32 index, 
			FVector p, 
			Rotation rotation)
		{
			_pipe1.Move(header, index, p, rotation);
			_pipe2.Move(header, index, p, rotation);
		}
		
		public void Collect(
			CommandHeader header, 
			Int32 index)
		{
			_pipe1.Collect(header, index);
			_pipe2.Collect(header, index);
		}
		
		public void Upgrade(
			CommandHeader header, 
			Int32 index)
		{
			_pipe1.Upgrade(header, index);
			_pipe2.Upgrade(header, index);
		}
		
		/// <summary>
		/// The three integers and the state keep their declaration order for both targets, so both
		/// sinks see an identical call.
		/// </summary>
		public void Produce(
			CommandHeader header, 
			Int32 index, 
			Int32 id, 
			Int32 count, 
			ProducerState state)
		{
			_pipe1.Produce(header, index, id, count, state);
			_pipe2.Produce(header, index, id, count, state);
		}
		
		public void Research(
			CommandHeader header, 
			Int32 index, 
			WeaponType type, 
			Int32 id)
		{
			_pipe1.Research(header, index, type, id);
			_pipe2.Research(header, index, type, id);
		}
		
		public void ImmediateComplete(
			CommandHeader header, 
			Int32 index, 
			ProducerState state)
		{
			_pipe1.ImmediateComplete(header, index, state);
			_pipe2.ImmediateComplete(header, index, state);
		}
		
		public void ImmediateBuild(
			CommandHeader header, 
			Int32 index)
		{
			_pipe1.ImmediateBuild(header, index);
			_pipe2.ImmediateBuild(header, index);
		}
		
		public void Cancel(
			CommandHeader header, 
			Int32 workerIndex)
		{
			_pipe1.Cancel(header, workerIndex);
			_pipe2.Cancel(header, workerIndex);
		}
		
		/// <summary>
		/// Both index and unitIndex are passed in the same positions to both targets. Swapping them
		/// here would make both sinks act on the wrong slot.
		/// </summary>
		public void Dequeue(
			CommandHeader header, 
			Int32 index, 
			Int32 unitIndex, 
			Int32 count, 
			ProducerState state)
		{
			_pipe1.Dequeue(header, index, unitIndex, count, state);
			_pipe2.Dequeue(header, index, unitIndex, count, state);
		}
		
		/// <summary>
		/// The name is handed to both targets as the same string reference. A null name is
		/// forwarded as null to each.
		/// </summary>
		public void Rename(
			CommandHeader header, 
			String name)
		{
			_pipe1.Rename(header, name);
			_pipe2.Rename(header, name);
		}
		
		public void ChangeCountry(
			CommandHeader header, 
			Int32 country)
		{
			_pipe1.ChangeCountry(header, country);
			_pipe2.ChangeCountry(header, country);
		}
		
		public void BuyResource(
			CommandHeader header, 
			ResourceId resource, 
			Int32 count, 
			Boolean featured)
		{
			_pipe1.BuyResource(header, resource, count, featured);
			_pipe2.BuyResource(header, resource, count, featured);
		}

        /// <summary>
        /// TimeSpan is a value type, so each target receives its own copy of the length. A change
        /// made by one target cannot reach the other.
        /// </summary>
        public void BuyShield(
            CommandHeader header,
            TimeSpan length)
        {
            _pipe1.BuyShield(header, length);
            _pipe2.BuyShield(header, length);
        }

        public void BuyGems(
			CommandHeader header, 
			Int32 count)
		{
			_pipe1.BuyGems(header, count);
			_pipe2.BuyGems(header, count);
		}
		
		/// <summary>
		/// Takes only the header, and each target receives that same header.
		/// </summary>
		public void ClearRecentDefences(
			CommandHeader header)
		{
			_pipe1.ClearRecentDefences(header);
			_pipe2.ClearRecentDefences(header);
		}
		
		/// <summary>
		/// The Weapon object is shared between the two calls rather than duplicated.
		/// </summary>
		public void DestroyWeapon(
			CommandHeader header, 
			Weapon weapon, 
			Boolean clan)
		{
			_pipe1.DestroyWeapon(header, weapon, clan);
			_pipe2.DestroyWeapon(header, weapon, clan);
		}
		
		public void CollectGraves(
			CommandHeader header, 
			Int32 count)
		{
			_pipe1.CollectGraves(header, count);
			_pipe2.CollectGraves(header, count);
		}

        public void RemoveObstacle(
            CommandHeader header,
            Int32 index,
            ObstaclesInfo info)
        {
            _pipe1.RemoveObstacle(header, index, info);
            _pipe2.RemoveObstacle(header, index, info);
        }
		
		public void ReloadTrap(
			CommandHeader header, 
			Int32 index)
		{
			_pipe1.ReloadTrap(header, index);
			_pipe2.ReloadTrap(header, index);
		}
		
		public void CollectAchievement(
			CommandHeader header, 
			AchievementId achievement)
		{
			_pipe1.CollectAchievement(header, achievement);
			_pipe2.CollectAchievement(header, achievement);
		}
		
		public void Boost(
			CommandHeader header, 
			Int32 index, 
			Boolean reuse)
		{
			_pipe1.Boost(header, index, reuse);
			_pipe2.Boost(header, index, reuse);
		}
		
		public void BoostAll(
			CommandHeader header, 
			Int32 descriptionId)
		{
			_pipe1.BoostAll(header, descriptionId);
			_pipe2.BoostAll(header, descriptionId);
		}
		
		public void UpdateLayout(
			CommandHeader header, 
			Int32 index, 
			Layout layout)
		{
			_pipe1.UpdateLayout(header, index, layout);
			_pipe2.UpdateLayout(header, index, layout);
		}
		
		public void ApplyLayout(
			CommandHeader header, 
			Int32 index)
		{
			_pipe1.ApplyLayout(header, index);
			_pipe2.ApplyLayout(header, index);
		}
		
		/// <summary>
		/// One of the two methods here with no CommandHeader. The timestamp and both flags go
		/// straight to the targets.
		/// </summary>
		public void ServerCity(
			DateTime when, 
			Boolean full, 
			Boolean obstacles)
		{
			_pipe1.ServerCity(when, full, obstacles);
			_pipe2.ServerCity(when, full, obstacles);
		}
		
		public void Achieved(
			CommandHeader header, 
			AchievementId achievement, 
			Int32 level)
		{
			_pipe1.Achieved(header, achievement, level);
			_pipe2.Achieved(header, achievement, level);
		}
		
		/// <summary>
		/// Both targets receive the same byte array instance. If _pipe1 overwrites its contents,
		/// _pipe2 sees the overwritten bytes.
		/// </summary>
		public void RemoveTroops(
			CommandHeader header, 
			DateTime now, 
			Byte[] key)
		{
			_pipe1.RemoveTroops(header, now, key);
			_pipe2.RemoveTroops(header, now, key);
		}
		
		/// <summary>
		/// Like RemoveTroops, this shares one key array between the two targets in sequence.
		/// </summary>
		public void RemoveSpells(
			CommandHeader header, 
			DateTime now, 
			Byte[] key)
		{
			_pipe1.RemoveSpells(header, now, key);
			_pipe2.RemoveSpells(header, now, key);
		}
		
		public void CollectClanWarReward(
			CommandHeader header)
		{
			_pipe1.CollectClanWarReward(header);
			_pipe2.CollectClanWarReward(header);
		}
		
		public void ChangeTowerMode(
			CommandHeader header, 
			Int32 index, 
			Int32 mode)
		{
			_pipe1.ChangeTowerMode(header, index, mode);
			_pipe2.ChangeTowerMode(header, index, mode);
		}

        public void GiveRobotsReward(
			CommandHeader header, 
			Int32 level)
        {
            _pipe1.GiveRobotsReward(header, level);
            _pipe2.GiveRobotsReward(header, level);
        }
		
		public void UpgradeWeaponOffer(
			CommandHeader header, 
			WeaponType type, 
			Int32 weaponId)
		{
			_pipe1.UpgradeWeaponOffer(header, type, weaponId);
			_pipe2.UpgradeWeaponOffer(header, type, weaponId);
		}
		
		public void ResetShield(
			CommandHeader header)
		{
			_pipe1.ResetShield(header);
			_pipe2.ResetShield(header);
		}		
		
		public void SendToReserve(
			CommandHeader header, 
			Int32 unitId)
		{
			_pipe1.SendToReserve(header, unitId);
			_pipe2.SendToReserve(header, unitId);
		}
		
		public void ResetSendToReserve(
			CommandHeader header)
		{
			_pipe1.ResetSendToReserve(header);
			_pipe2.ResetSendToReserve(header);
		}
		
		/// <summary>
		/// Takes no header, only three integers, and forwards them in order.
		/// </summary>
		public void ChangeHero(
			Int32 index, 
			Int32 hero, 
			Int32 level)
		{
			_pipe1.ChangeHero(index, hero, level);
			_pipe2.ChangeHero(index, hero, level);
		}
		
		public void OfferTransfer(
			CommandHeader header, 
			String lastOfferId, 
			DateTime offerLastStart)
		{
			_pipe1.OfferTransfer(header, lastOfferId, offerLastStart);
			_pipe2.OfferTransfer(header, lastOfferId, offerLastStart);
		}
		
		/// <summary>
		/// The SpecialOffer object is passed by reference to both targets.
		/// </summary>
		public void OfferStart(
			CommandHeader header, 
			SpecialOffer offer)
		{
			_pipe1.OfferStart(header, offer);
			_pipe2.OfferStart(header, offer);
		}
		
		/// <summary>
		/// The first parameter is a CommandHeader even though it is named pushCommand. It is
		/// forwarded in the header position like every other method's header.
		/// </summary>
		public void ResetOffer(
			CommandHeader pushCommand, 
			Boolean bought)
		{
			_pipe1.ResetOffer(pushCommand, bought);
			_pipe2.ResetOffer(pushCommand, bought);
		}
	}
	
	/// <summary>
	/// One-way remote procedure calls for City
	/// </summary>
	public sealed class CityLogger : ICity
	{
		/// <summary>
		/// The caller's collection, held by reference. Each ICity call adds exactly one string, and
		/// this class never reads, removes or clears entries. The class adds no locking, so whether
		/// concurrent calls are supported depends on the collection passed in.
		/// </summary>
		private System.Collections.Generic.ICollection<String> _feed;
		/// <summary>
		/// Tag written between brackets after the method name. The one-argument constructor leaves
		/// it at the default value of its type. Whether that default prints depends on its Empty
		/// property.
		/// </summary>
		private ObjectId _id;
		
		/// <summary>
		/// Keeps the feed reference and the id. Lines from several loggers that share one feed can
		/// be told apart when their ids differ.
		/// </summary>
		public CityLogger(System.Collections.Generic.ICollection<String> feed, ObjectId id)
		{
			_feed = feed;
			_id = id;
		}
		
		/// <summary>
		/// Leaves _id unassigned, so every line is built from the default ObjectId and the check on
		/// Empty decides if a bracket segment appears.
		/// </summary>
		public CityLogger(System.Collections.Generic.ICollection<String> feed)
		{
			_feed = feed;
		}
		
		/// <summary>
		/// Factory matching the two-argument constructor.
		/// </summary>
		public static CityLogger Instantiate(
			System.Collections.Generic.ICollection<String> feed, 
			ObjectId id)
		{
			return new CityLogger(feed, id);
		}
		
		/// <summary>
		/// Factory matching the one-argument constructor.
		/// </summary>
		public static CityLogger Instantiate(
			System.Collections.Generic.ICollection<String> feed)
		{
			return new CityLogger(feed);
		}
		
		/// <summary>
		/// The arguments are written in declaration order, each through its ToString. With a
		/// non-empty id and type 7, the line reads ICity.Build[id](header, 7, position, rotation),
		/// where each name stands for that value's text.
		/// </summary>
		public void Build(
			CommandHeader header, 
			Int32 type, 
			FVector position, 
			Rotation rotation)
		{
			var stringBuilder = new System.Text.StringBuilder();
			stringBuilder.Append("ICity.Build");
			// When _id reports Empty, the whole segment is skipped rather than written as empty
			// brackets. The line then goes straight from the method name to the opening
			// parenthesis.
			if (!_id.Empty)
			{
				stringBuilder.Append("[");
				stringBuilder.Append(_id);
				stringBuilder.Append("]");
			}
			stringBuilder.Append("(");
			// StringBuilder.Append of an object writes its ToString result. A null reference
			// writes nothing, which leaves two separators side by side in the line.
			stringBuilder.Append(header);
			stringBuilder.Append(", ");
			stringBuilder.Append(type);
			stringBuilder.Append(", ");
			stringBuilder.Append(position);
			stringBuilder.Append(", ");
			stringBuilder.Append(rotation);
			stringBuilder.Append(")");
			// The line is fully built before Add, so the feed receives one complete string per
			// call. If any ToString above throws, nothing is added for that call.
			_feed.Add(stringBuilder.ToString());
		}
		
		/// <summary>
		/// The format is positional and writes no parameter names. A reader of the feed must know
		/// the order: header, index, p, rotation.
		/// </summary>
		public void Move(
			CommandHeader header, 
			Int32 index, 
			FVector p, 
			Rotation rotation)
		{
			var stringBuilder = new System.Text.StringBuilder();
			stringBuilder.Append("ICity.Move");
			if (!_id.Empty)
			{
				stringBuilder.Append("[");
				stringBuilder.Append(_id);
				stringBuilder.Append("]");
			}
			stringBuilder.Append("(");
			stringBuilder.Append(header);
			stringBuilder.Append(", ");
			stringBuilder.Append(index);
			stringBuilder.Append(", ");
			stringBuilder.Append(p);
			stringBuilder.Append(", ");
			stringBuilder.Append(rotation);
			stringBuilder.Append(")");
			_feed.Add(stringBuilder.ToString());
		}
		
		/// <summary>
		/// Worked case: with an empty id and index 3, the result is ICity.Collect(header, 3).
		/// </summary>
		public void Collect(
			CommandHeader header, 
			Int32 index)
		{
			var stringBuilder = new System.Text.StringBuilder();
			stringBuilder.Append("ICity.Collect");
			if (!_id.Empty)
			{
				stringBuilder.Append("[");
				stringBuilder.Append(_id);
				stringBuilder.Append("]");
			}
			stringBuilder.Append("(");
			stringBuilder.Append(header);
			stringBuilder.Append(", ");
			stringBuilder.Append(index);
			stringBuilder.Append(")");
			_feed.Add(stringBuilder.ToString());
		}
		
		/// <summary>
		/// The layout is the same as Collect: header, then index, with only the method name
		/// differing.
		/// </summary>
		public void Upgrade(
			CommandHeader header, 
			Int32 index)
		{
			var stringBuilder = new System.Text.StringBuilder();
			stringBuilder.Append("ICity.Upgrade");
			if (!_id.Empty)
			{
				stringBuilder.Append("[");
				stringBuilder.Append(_id);
				stringBuilder.Append("]");
			}
			stringBuilder.Append("(");
			stringBuilder.Append(header);
			stringBuilder.Append(", ");
			stringBuilder.Append(index);
			stringBuilder.Append(")");
			_feed.Add(stringBuilder.ToString());
		}
		
		/// <summary>
		/// Five arguments are written in order. For index 2, id 10 and count 5, the line ends with
		/// ", 2, 10, 5, state)".
		/// </summary>
		public void Produce(
			CommandHeader header, 
			Int32 index, 
			Int32 id, 
			Int32 count, 
			ProducerState state)
		{
			var stringBuilder = new System.Text.StringBuilder();
			stringBuilder.Append("ICity.Produce");
			if (!_id.Empty)
			{
				stringBuilder.Append("[");
				stringBuilder.Append(_id);
				stringBuilder.Append("]");
			}
			stringBuilder.Append("(");
			stringBuilder.Append(header);
			stringBuilder.Append(", ");
			stringBuilder.Append(index);
			stringBuilder.Append(", ");
			stringBuilder.Append(id);
			stringBuilder.Append(", ");
			stringBuilder.Append(count);
			stringBuilder.Append(", ");
			stringBuilder.Append(state);
			stringBuilder.Append(")");
			_feed.Add(stringBuilder.ToString());
		}
		
		/// <summary>
		/// The type argument is written through its own ToString, placed between index and id.
		/// </summary>
		public void Research(
			CommandHeader header, 
			Int32 index, 
			WeaponType type, 
			Int32 id)
		{
			var stringBuilder = new System.Text.StringBuilder();
			stringBuilder.Append("ICity.Research");
			if (!_id.Empty)
			{
				stringBuilder.Append("[");
				stringBuilder.Append(_id);
				stringBuilder.Append("]");
			}
			stringBuilder.Append("(");
			stringBuilder.Append(header);
			stringBuilder.Append(", ");
			stringBuilder.Append(index);
			stringBuilder.Append(", ");
			stringBuilder.Append(type);
			stringBuilder.Append(", ");
			stringBuilder.Append(id);
			stringBuilder.Append(")");
			_feed.Add(stringBuilder.ToString());
		}
		
		/// <summary>
		/// The state is written last, after the header and index.
		/// </summary>
		public void ImmediateComplete(
			CommandHeader header, 
			Int32 index, 
			ProducerState state)
		{
			var stringBuilder = new System.Text.StringBuilder();
			stringBuilder.Append("ICity.ImmediateComplete");
			if (!_id.Empty)
			{
				stringBuilder.Append("[");
				stringBuilder.Append(_id);
				stringBuilder.Append("]");
			}
			stringBuilder.Append("(");
			stringBuilder.Append(header);
			stringBuilder.Append(", ");
			stringBuilder.Append(index);
			stringBuilder.Append(", ");
			stringBuilder.Append(state);
			stringBuilder.Append(")");
			_feed.Add(stringBuilder.ToString());
		}
		
		/// <summary>
		/// Header and index only, the same shape as Collect and Upgrade.
		/// </summary>
		public void ImmediateBuild(
			CommandHeader header, 
			Int32 index)
		{
			var stringBuilder = new System.Text.StringBuilder();
			stringBuilder.Append("ICity.ImmediateBuild");
			if (!_id.Empty)
			{
				stringBuilder.Append("[");
				stringBuilder.Append(_id);
				stringBuilder.Append("]");
			}
			stringBuilder.Append("(");
			stringBuilder.Append(header);
			stringBuilder.Append(", ");
			stringBuilder.Append(index);
			stringBuilder.Append(")");
			_feed.Add(stringBuilder.ToString());
		}
		
		/// <summary>
		/// The worker index is written as a plain number in the second slot.
		/// </summary>
		public void Cancel(
			CommandHeader header, 
			Int32 workerIndex)
		{
			var stringBuilder = new System.Text.StringBuilder();
			stringBuilder.Append("ICity.Cancel");
			if (!_id.Empty)
			{
				stringBuilder.Append("[");
				stringBuilder.Append(_id);
				stringBuilder.Append("]");
			}
			stringBuilder.Append("(");
			stringBuilder.Append(header);
			stringBuilder.Append(", ");
			stringBuilder.Append(workerIndex);
			stringBuilder.Append(")");
			_feed.Add(stringBuilder.ToString());
		}
		
		/// <summary>
		/// Writes two separate integers, index and unitIndex, before count. Their order in the line
		/// is the only way to tell them apart.
		/// </summary>
		public void Dequeue(
			CommandHeader header, 
			Int32 index, 
			Int32 unitIndex, 
			Int32 count, 
			ProducerState state)
		{
			var stringBuilder = new System.Text.StringBuilder();
			stringBuilder.Append("ICity.Dequeue");
			if (!_id.Empty)
			{
				stringBuilder.Append("[");
				stringBuilder.Append(_id);
				stringBuilder.Append("]");
			}
			stringBuilder.Append("(");
			stringBuilder.Append(header);
			stringBuilder.Append(", ");
			stringBuilder.Append(index);
			stringBuilder.Append(", ");
			stringBuilder.Append(unitIndex);
			stringBuilder.Append(", ");
			stringBuilder.Append(count);
			stringBuilder.Append(", ");
			stringBuilder.Append(state);
			stringBuilder.Append(")");
			_feed.Add(stringBuilder.ToString());
		}
		
		/// <summary>
		/// The name is written as is, with no quotes or escaping. Commas or parentheses inside it
		/// appear literally in the line. A null name writes nothing, giving ICity.Rename(header, ).
		/// </summary>
		public void Rename(
			CommandHeader header, 
			String name)
		{
			var stringBuilder = new System.Text.StringBuilder();
			stringBuilder.Append("ICity.Rename");
			if (!_id.Empty)
			{
				stringBuilder.Append("[");
				stringBuilder.Append(_id);
				stringBuilder.Append("]");
			}
			stringBuilder.Append("(");
			stringBuilder.Append(header);
			stringBuilder.Append(", ");
			stringBuilder.Append(name);
			stringBuilder.Append(")");
			_feed.Add(stringBuilder.ToString());
		}
		
		/// <summary>
		/// The country is written as a bare integer.
		/// </summary>
		public void ChangeCountry(
			CommandHeader header, 
			Int32 country)
		{
			var stringBuilder = new System.Text.StringBuilder();
			stringBuilder.Append("ICity.ChangeCountry");
			if (!_id.Empty)
			{
				stringBuilder.Append("[");
				stringBuilder.Append(_id);
				stringBuilder.Append("]");
			}
			stringBuilder.Append("(");
			stringBuilder.Append(header);
			stringBuilder.Append(", ");
			stringBuilder.Append(country);
			stringBuilder.Append(")");
			_feed.Add(stringBuilder.ToString());
		}
		
		/// <summary>
		/// The Boolean is written as True or False by StringBuilder.Append, after the resource and
		/// count.
		/// </summary>
		public void BuyResource(
			CommandHeader header, 
			ResourceId resource, 
			Int32 count, 
			Boolean featured)
		{
			var stringBuilder = new System.Text.StringBuilder();
			stringBuilder.Append("ICity.BuyResource");
			if (!_id.Empty)
			{
				stringBuilder.Append("[");
				stringBuilder.Append(_id);
				stringBuilder.Append("]");
			}
			stringBuilder.Append("(");
			stringBuilder.Append(header);
			stringBuilder.Append(", ");
			stringBuilder.Append(resource);
			stringBuilder.Append(", ");
			stringBuilder.Append(count);
			stringBuilder.Append(", ");
			stringBuilder.Append(featured);
			stringBuilder.Append(")");
			_feed.Add(stringBuilder.ToString());
		}
        /// <summary>
        /// The TimeSpan uses its default text form. For example, 90 minutes appears as 01:30:00,
        /// and 2 days appears as 2.00:00:00.
        /// </summary>
        public void BuyShield(
            CommandHeader header,
            TimeSpan length)
        {
            var stringBuilder = new System.Text.StringBuilder();
            stringBuilder.Append("ICity.BuyShield");
            if (!_id.Empty)
            {
                stringBuilder.Append("[");
                stringBuilder.Append(_id);
                stringBuilder.Append("]");
            }
            stringBuilder.Append("(");
            stringBuilder.Append(header);
            stringBuilder.Append(", ");
            stringBuilder.Append(length);
            stringBuilder.Append(")");
            _feed.Add(stringBuilder.ToString());
        }
        /// <summary>
        /// Header and gem count are written as two positional values.
        /// </summary>
        public void BuyGems(
			CommandHeader header, 
			Int32 count)
		{
			var stringBuilder = new System.Text.StringBuilder();
			stringBuilder.Append("ICity.BuyGems");
			if (!_id.Empty)
			{
				stringBuilder.Append("[");
				stringBuilder.Append(_id);
				stringBuilder.Append("]");
			}
			stringBuilder.Append("(");
			stringBuilder.Append(header);
			stringBuilder.Append(", ");
			stringBuilder.Append(count);
			stringBuilder.Append(")");
			_feed.Add(stringBuilder.ToString());
		}
		
		/// <summary>
		/// Only the header is written, so the line is ICity.ClearRecentDefences(header), with the
		/// bracketed id inserted before the parenthesis when present.
		/// </summary>
		public void ClearRecentDefences(
			CommandHeader header)
		{
			var stringBuilder = new System.Text.StringBuilder();
			stringBuilder.Append("ICity.ClearRecentDefences");
			if (!_id.Empty)
			{
				stringBuilder.Append("[");
				stringBuilder.Append(_id);
				stringBuilder.Append("]");
			}
			stringBuilder.Append("(");
			stringBuilder.Append(header);
			stringBuilder.Append(")");
			_feed.Add(stringBuilder.ToString());
		}
		
		/// <summary>
		/// The Weapon object's ToString supplies its text, followed by the clan flag as True or
		/// False.
		/// </summary>
		public void DestroyWeapon(
			CommandHeader header, 
			Weapon weapon, 
			Boolean clan)
		{
			var stringBuilder = new System.Text.StringBuilder();
			stringBuilder.Append("ICity.DestroyWeapon");
			if (!_id.Empty)
			{
				stringBuilder.Append("[");
				stringBuilder.Append(_id);
				stringBuilder.Append("]");
			}
			stringBuilder.Append("(");
			stringBuilder.Append(header);
			stringBuilder.Append(", ");
			stringBuilder.Append(weapon);
			stringBuilder.Append(", ");
			stringBuilder.Append(clan);
			stringBuilder.Append(")");
			_feed.Add(stringBuilder.ToString());
		}
		
		/// <summary>
		/// The count is written as the second argument after the header.
		/// </summary>
		public void CollectGraves(
			CommandHeader header, 
			Int32 count)
		{
			var stringBuilder = new System.Text.StringBuilder();
			stringBuilder.Append("ICity.CollectGraves");
			if (!_id.Empty)
			{
				stringBuilder.Append("[");
				stringBuilder.Append(_id);
				stringBuilder.Append("]");
			}
			stringBuilder.Append("(");
			stringBuilder.Append(header);
			stringBuilder.Append(", ");
			stringBuilder.Append(count);
			stringBuilder.Append(")");
			_feed.Add(stringBuilder.ToString());
		}

        /// <summary>
        /// The ObstaclesInfo value is written last, through its ToString.
        /// </summary>
        public void RemoveObstacle(
            CommandHeader header,
            Int32 index,
            ObstaclesInfo info)
        {
            var stringBuilder = new System.Text.StringBuilder();
            stringBuilder.Append("ICity.RemoveObstacle");
            if (!_id.Empty)
            {
                stringBuilder.Append("[");
                stringBuilder.Append(_id);
                stringBuilder.Append("]");
            }
            stringBuilder.Append("(");
            stringBuilder.Append(header);
            stringBuilder.Append(", ");
            stringBuilder.Append(index);
            stringBuilder.Append(", ");
            stringBuilder.Append(info);
            stringBuilder.Append(")");
            _feed.Add(stringBuilder.ToString());
        }
		
		/// <summary>
		/// Header and index only.
		/// </summary>
		public void ReloadTrap(
			CommandHeader header, 
			Int32 index)
		{
			var stringBuilder = new System.Text.StringBuilder();
			stringBuilder.Append("ICity.ReloadTrap");
			if (!_id.Empty)
			{
				stringBuilder.Append("[");
				stringBuilder.Append(_id);
				stringBuilder.Append("]");
			}
			stringBuilder.Append("(");
			stringBuilder.Append(header);
			stringBuilder.Append(", ");
			stringBuilder.Append(index);
			stringBuilder.Append(")");
			_feed.Add(stringBuilder.ToString());
		}

		/// <summary>
		/// The achievement is written through its ToString.
		/// </summary>
		public void CollectAchievement(
			CommandHeader header, 
			AchievementId achievement)
		{
			var stringBuilder = new System.Text.StringBuilder();
			stringBuilder.Append("ICity.CollectAchievement");
			if (!_id.Empty)
			{
				stringBuilder.Append("[");
				stringBuilder.Append(_id);
				stringBuilder.Append("]");
			}
			stringBuilder.Append("(");
			stringBuilder.Append(header);
			stringBuilder.Append(", ");
			stringBuilder.Append(achievement);
			stringBuilder.Append(")");
			_feed.Add(stringBuilder.ToString());
		}
		
		/// <summary>
		/// The reuse flag is appended as True or False after the index.
		/// </summary>
		public void Boost(
			CommandHeader header, 
			Int32 index, 
			Boolean reuse)
		{
			var stringBuilder = new System.Text.StringBuilder();
			stringBuilder.Append("ICity.Boost");
			if (!_id.Empty)
			{
				stringBuilder.Append("[");
				stringBuilder.Append(_id);
				stringBuilder.Append("]");
			}
			stringBuilder.Append("(");
			stringBuilder.Append(header);
			stringBuilder.Append(", ");
			stringBuilder.Append(index);
			stringBuilder.Append(", ");
			stringBuilder.Append(reuse);
			stringBuilder.Append(")");
			_feed.Add(stringBuilder.ToString());
		}
		
		/// <summary>
		/// The description id is written as the only argument after the header.
		/// </summary>
		public void BoostAll(
			CommandHeader header, 
			Int32 descriptionId)
		{
			var stringBuilder = new System.Text.StringBuilder();
			stringBuilder.Append("ICity.BoostAll");
			if (!_id.Empty)
			{
				stringBuilder.Append("[");
				stringBuilder.Append(_id);
				stringBuilder.Append("]");
			}
			stringBuilder.Append("(");
			stringBuilder.Append(header);
			stringBuilder.Append(", ");
			stringBuilder.Append(descriptionId);
			stringBuilder.Append(")");
			_feed.Add(stringBuilder.ToString());
		}
		
		/// <summary>
		/// The Layout object is written through its ToString, after the index.
		/// </summary>
		public void UpdateLayout(
			CommandHeader header, 
			Int32 index, 
			Layout layout)
		{
			var stringBuilder = new System.Text.StringBuilder();
			stringBuilder.Append("ICity.UpdateLayout");
			if (!_id.Empty)
			{
				stringBuilder.Append("[");
				stringBuilder.Append(_id);
				stringBuilder.Append("]");
			}
			stringBuilder.Append("(");
			stringBuilder.Append(header);
			stringBuilder.Append(", ");
			stringBuilder.Append(index);
			stringBuilder.Append(", ");
			stringBuilder.Append(layout);
			stringBuilder.Append(")");
			_feed.Add(stringBuilder.ToString());
		}
		
		/// <summary>
		/// Same shape as ReloadTrap: header and index.
		/// </summary>
		public void ApplyLayout(
			CommandHeader header, 
			Int32 index)
		{
			var stringBuilder = new System.Text.StringBuilder();
			stringBuilder.Append("ICity.ApplyLayout");
			if (!_id.Empty)
			{
				stringBuilder.Append("[");
				stringBuilder.Append(_id);
				stringBuilder.Append("]");
			}
			stringBuilder.Append("(");
			stringBuilder.Append(header);
			stringBuilder.Append(", ");
			stringBuilder.Append(index);
			stringBuilder.Append(")");
			_feed.Add(stringBuilder.ToString());
		}
		
		/// <summary>
		/// Has no header, so the line starts directly with the timestamp, then the two flags as
		/// True or False.
		/// </summary>
		public void ServerCity(
			DateTime when, 
			Boolean full, 
			Boolean obstacles)
		{
			var stringBuilder = new System.Text.StringBuilder();
			stringBuilder.Append("ICity.ServerCity");
			if (!_id.Empty)
			{
				stringBuilder.Append("[");
				stringBuilder.Append(_id);
				stringBuilder.Append("]");
			}
			stringBuilder.Append("(");
			// The DateTime goes through Output.AppendDateTime instead of Append. All four DateTime
			// arguments in this class use this helper, so timestamps in the feed share one
			// formatting path.
			Output.AppendDateTime(stringBuilder, when);
			stringBuilder.Append(", ");
			stringBuilder.Append(full);
			stringBuilder.Append(", ");
			stringBuilder.Append(obstacles);
			stringBuilder.Append(")");
			_feed.Add(stringBuilder.ToString());
		}
		
		/// <summary>
		/// The achievement, then the level, follow the header.
		/// </summary>
		public void Achieved(
			CommandHeader header, 
			AchievementId achievement, 
			Int32 level)
		{
			var stringBuilder = new System.Text.StringBuilder();
			stringBuilder.Append("ICity.Achieved");
			if (!_id.Empty)
			{
				stringBuilder.Append("[");
				stringBuilder.Append(_id);
				stringBuilder.Append("]");
			}
			stringBuilder.Append("(");
			stringBuilder.Append(header);
			stringBuilder.Append(", ");
			stringBuilder.Append(achievement);
			stringBuilder.Append(", ");
			stringBuilder.Append(level);
			stringBuilder.Append(")");
			_feed.Add(stringBuilder.ToString());
		}
		
		/// <summary>
		/// Mixes a header, a timestamp written by the shared date helper, and a byte array.
		/// </summary>
		public void RemoveTroops(
			CommandHeader header, 
			DateTime now, 
			Byte[] key)
		{
			var stringBuilder = new System.Text.StringBuilder();
			stringBuilder.Append("ICity.RemoveTroops");
			if (!_id.Empty)
			{
				stringBuilder.Append("[");
				stringBuilder.Append(_id);
				stringBuilder.Append("]");
			}
			stringBuilder.Append("(");
			stringBuilder.Append(header);
			stringBuilder.Append(", ");
			Output.AppendDateTime(stringBuilder, now);
			stringBuilder.Append(", ");
			// The array goes through Output.AppendEnumerable. StringBuilder.Append on an array
			// would write only its type name, System.Byte[], and none of its contents.
			Output.AppendEnumerable(stringBuilder, key);
			stringBuilder.Append(")");
			_feed.Add(stringBuilder.ToString());
		}
		
		/// <summary>
		/// Built exactly like RemoveTroops, with only the method name differing, so the two lines
		/// can be compared field by field.
		/// </summary>
		public void RemoveSpells(
			CommandHeader header, 
			DateTime now, 
			Byte[] key)
		{
			var stringBuilder = new System.Text.StringBuilder();
			stringBuilder.Append("ICity.RemoveSpells");
			if (!_id.Empty)
			{
				stringBuilder.Append("[");
				stringBuilder.Append(_id);
				stringBuilder.Append("]");
			}
			stringBuilder.Append("(");
			stringBuilder.Append(header);
			stringBuilder.Append(", ");
			Output.AppendDateTime(stringBuilder, now);
			stringBuilder.Append(", ");
			Output.AppendEnumerable(stringBuilder, key);
			stringBuilder.Append(")");
			_feed.Add(stringBuilder.ToString());
		}
		
		/// <summary>
		/// Only the header is written.
		/// </summary>
		public void CollectClanWarReward(
			CommandHeader header)
		{
			var stringBuilder = new System.Text.StringBuilder();
			stringBuilder.Append("ICity.CollectClanWarReward");
			if (!_id.Empty)
			{
				stringBuilder.Append("[");
				stringBuilder.Append(_id);
				stringBuilder.Append("]");
			}
			stringBuilder.Append("(");
			stringBuilder.Append(header);
			stringBuilder.Append(")");
			_feed.Add(stringBuilder.ToString());
		}
		
		/// <summary>
		/// Index and mode are written as two integers in that order.
		/// </summary>
		public void ChangeTowerMode(
			CommandHeader header, 
			Int32 index, 
			Int32 mode)
		{
			var stringBuilder = new System.Text.StringBuilder();
			stringBuilder.Append("ICity.ChangeTowerMode");
			if (!_id.Empty)
			{
				stringBuilder.Append("[");
				stringBuilder.Append(_id);
				stringBuilder.Append("]");
			}
			stringBuilder.Append("(");
			stringBuilder.Append(header);
			stringBuilder.Append(", ");
			stringBuilder.Append(index);
			stringBuilder.Append(", ");
			stringBuilder.Append(mode);
			stringBuilder.Append(")");
			_feed.Add(stringBuilder.ToString());
		}

        /// <summary>
        /// The level is written as the second value after the header.
        /// </summary>
        public void GiveRobotsReward(
			CommandHeader header, 
			Int32 level)
        {
            var stringBuilder = new System.Text.StringBuilder();
            stringBuilder.Append("ICity.GiveRobotsReward");
            if (!_id.Empty)
            {
                stringBuilder.Append("[");
                stringBuilder.Append(_id);
                stringBuilder.Append("]");
            }
            stringBuilder.Append("(");
            stringBuilder.Append(header);
            stringBuilder.Append(", ");
            stringBuilder.Append(level);
            stringBuilder.Append(")");
            _feed.Add(stringBuilder.ToString());
        }
		
		/// <summary>
		/// The weapon type and the weapon id follow the header, in the same order as the
		/// UpgradeWeaponOffer parameters.
		/// </summary>
		public void UpgradeWeaponOffer(
			CommandHeader header, 
			WeaponType type, 
			Int32 weaponId)
		{
			var stringBuilder = new System.Text.StringBuilder();
			stringBuilder.Append("ICity.UpgradeWeaponOffer");
			if (!_id.Empty)
			{
				stringBuilder.Append("[");
				stringBuilder.Append(_id);
				stringBuilder.Append("]");
			}
			stringBuilder.Append("(");
			stringBuilder.Append(header);
			stringBuilder.Append(", ");
			stringBuilder.Append(type);
			stringBuilder.Append(", ");
			stringBuilder.Append(weaponId);
			stringBuilder.Append(")");
			_feed.Add(stringBuilder.ToString());
		}
		
		/// <summary>
		/// Only the header is written.
		/// </summary>
		public void ResetShield(
			CommandHeader header)
		{
			var stringBuilder = new System.Text.StringBuilder();
			stringBuilder.Append("ICity.ResetShield");
			if (!_id.Empty)
			{
				stringBuilder.Append("[");
				stringBuilder.Append(_id);
				stringBuilder.Append("]");
			}
			stringBuilder.Append("(");
			stringBuilder.Append(header);
			stringBuilder.Append(")");
			_feed.Add(stringBuilder.ToString());
		}		
		
		/// <summary>
		/// The unit id is written after the header.
		/// </summary>
		public void SendToReserve(
			CommandHeader header, 
			Int32 unitId)
		{
			var stringBuilder = new System.Text.StringBuilder();
			stringBuilder.Append("ICity.SendToReserve");
			if (!_id.Empty)
			{
				stringBuilder.Append("[");
				stringBuilder.Append(_id);
				stringBuilder.Append("]");
			}
			stringBuilder.Append("(");
			stringBuilder.Append(header);
			stringBuilder.Append(", ");
			stringBuilder.Append(unitId);
			stringBuilder.Append(")");
			_feed.Add(stringBuilder.ToString());
		}
		
		/// <summary>
		/// Only the header is written.
		/// </summary>
		public void ResetSendToReserve(
			CommandHeader header)
		{
			var stringBuilder = new System.Text.StringBuilder();
			stringBuilder.Append("ICity.ResetSendToReserve");
			if (!_id.Empty)
			{
				stringBuilder.Append("[");
				stringBuilder.Append(_id);
				stringBuilder.Append("]");
			}
			stringBuilder.Append("(");
			stringBuilder.Append(header);
			stringBuilder.Append(")");
			_feed.Add(stringBuilder.ToString());
		}
		
		/// <summary>
		/// No header exists here, so the first value inside the parentheses is the index, followed
		/// by hero and level.
		/// </summary>
		public void ChangeHero(
			Int32 index, 
			Int32 hero, 
			Int32 level)
		{
			var stringBuilder = new System.Text.StringBuilder();
			stringBuilder.Append("ICity.ChangeHero");
			if (!_id.Empty)
			{
				stringBuilder.Append("[");
				stringBuilder.Append(_id);
				stringBuilder.Append("]");
			}
			stringBuilder.Append("(");
			stringBuilder.Append(index);
			stringBuilder.Append(", ");
			stringBuilder.Append(hero);
			stringBuilder.Append(", ");
			stringBuilder.Append(level);
			stringBuilder.Append(")");
			_feed.Add(stringBuilder.ToString());
		}
		
		/// <summary>
		/// The offer id string is appended raw. A null id writes nothing, so the line reads
		/// (header, , time), with the time formatted by Output.AppendDateTime.
		/// </summary>
		public void OfferTransfer(
			CommandHeader header, 
			String lastOfferId, 
			DateTime offerLastStart)
		{
			var stringBuilder = new System.Text.StringBuilder();
			stringBuilder.Append("ICity.OfferTransfer");
			if (!_id.Empty)
			{
				stringBuilder.Append("[");
				stringBuilder.Append(_id);
				stringBuilder.Append("]");
			}
			stringBuilder.Append("(");
			stringBuilder.Append(header);
			stringBuilder.Append(", ");
			stringBuilder.Append(lastOfferId);
			stringBuilder.Append(", ");
			Output.AppendDateTime(stringBuilder, offerLastStart);
			stringBuilder.Append(")");
			_feed.Add(stringBuilder.ToString());
		}
		
		/// <summary>
		/// The SpecialOffer object's ToString supplies its text.
		/// </summary>
		public void OfferStart(
			CommandHeader header, 
			SpecialOffer offer)
		{
			var stringBuilder = new System.Text.StringBuilder();
			stringBuilder.Append("ICity.OfferStart");
			if (!_id.Empty)
			{
				stringBuilder.Append("[");
				stringBuilder.Append(_id);
				stringBuilder.Append("]");
			}
			stringBuilder.Append("(");
			stringBuilder.Append(header);
			stringBuilder.Append(", ");
			stringBuilder.Append(offer);
			stringBuilder.Append(")");
			_feed.Add(stringBuilder.ToString());
		}
		
		/// <summary>
		/// pushCommand is a CommandHeader and fills the usual header slot, followed by the bought
		/// flag as True or False.
		/// </summary>
		public void ResetOffer(
			CommandHeader pushCommand, 
			Boolean bought)
		{
			var stringBuilder = new System.Text.StringBuilder();
			stringBuilder.Append("ICity.ResetOffer");
			if (!_id.Empty)
			{
				stringBuilder.Append("[");
				stringBuilder.Append(_id);
				stringBuilder.Append("]");
			}
			stringBuilder.Append("(");
			stringBuilder.Append(pushCommand);
			stringBuilder.Append(", ");
			stringBuilder.Append(bought);
			stringBuilder.Append(")");
			_feed.Add(stringBuilder.ToString());
		}
	}
}
