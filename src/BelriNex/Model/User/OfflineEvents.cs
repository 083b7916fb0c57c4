/*
 * Collects what happened to a player while offline: defences against them, payments, received
 * donations and the highest damage per building slot. It is emptied with Clear once delivered.
 * Every change marks the OfflineEvents block through the modified-blocks object passed to the
 * constructor.
 */
using Common.Nexus;
using Common.Objects;
using System;
using System.Collections.Generic;

namespace BelriNex.Model.User
{
	public class OfflineEvents
	{
		private readonly ModifiedBlocksBase _modified;

		public OfflineEvents(ModifiedBlocksBase modified)
		{
			this._modified = modified;
			this.Defences = new List<RecentDefence>();
			this.Payments = new List<Payment>();
			this.ReceivedDonations = new List<ReceivedDonation>();
			this.Damages = new int[0];
		}

		public ICollection<RecentDefence> Defences
		{
			get;
			private set;
		}

		public ICollection<Payment> Payments
		{
			get;
			private set;
		}

		public ICollection<ReceivedDonation> ReceivedDonations
		{
			get;
			private set;
		}

		public int[] Damages
		{
			get;
			internal set;
		}

		/// <summary>
		/// Counts only defences, not payments or donations.
		/// </summary>
		public int Count
		{
			get
			{
				return Defences.Count;
			}
		}

		public bool IsReadOnly
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Adds three defences with rating changes −13, −3 and 7, dated 1, 21 and 41 hours ago.
		/// </summary>
		public void DebugInit(ObjectId attacker)
		{
			for (int i = 0; i < 3; i++)
			{
				Defences.Add(new RecentDefence {Attacker = attacker, RatingChange = (sbyte) (i*10 - 13), Time = DateTime.UtcNow - TimeSpan.FromHours(i*20 + 1)});
			}
		}

		/// <summary>
		/// Returns false when nothing was stored, so the block is not marked modified for an empty
		/// clear.
		/// </summary>
		public bool Clear()
		{
			if (Defences.Count == 0 && Payments.Count == 0 && ReceivedDonations.Count == 0 && Damages.IsNullOrEmpty())
			{
				return false;
			}
			Defences.Clear();
			Payments.Clear();
			ReceivedDonations.Clear();
			Damages = new int[0];
			Modified();
			return true;
		}

		public void AddDefence(ObjectId enemy, int ratingChange, DateTime time, int[] buildingDamage)
		{
			RecentDefence item = new RecentDefence {Attacker = enemy, RatingChange = (sbyte) ratingChange, Time = time};
			Defences.Add(item);
			ApplyDamages(buildingDamage);
			Modified();
		}

		/// <summary>
		/// Widens the array when needed and keeps the maximum per index: [5,0] merged with [3,7,2]
		/// gives [5,7,2].
		/// </summary>
		public void ApplyDamages(int[] damages)
		{
			if (Damages.Length < damages.Length)
			{
				int[] overload = new int[damages.Length];
				Array.Copy(Damages, 0, overload, 0, Damages.Length);
				Damages = overload;
			}
			for (int i = 0; i != damages.Length; i++)
			{
				Damages[i] = Math.Max(Damages[i], damages[i]);
			}
			Modified();
		}

		public void AddPayment(Payment payment)
		{
			Payments.Add(payment);
			Modified();
		}

		public void AddDonation(ObjectId donator, int unit, int level)
		{
			ReceivedDonations.Add(new ReceivedDonation {Donator = donator, Unit = unit, Level = level});
			Modified();
		}

		private void Modified()
		{
			_modified.Set(UserBlock.OfflineEvents);
		}
	}
}
