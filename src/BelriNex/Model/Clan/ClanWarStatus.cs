/*
 * Holds a clan's war history and rating state as a DTO whose fields carry version attributes. Add
 * records one finished war: it shifts the rolling ratings history, updates the decaying win
 * rating, and moves LeagueCounter up or down. League, ClanWarRating and Stability are derived from
 * these fields, and FutureRating previews a result by applying Add to a copy. Reserve holds units
 * kept in order by Insert, and ChangeUserReserve takes units out of it within a weight limit.
 * Mutating methods call Modified, which flags the War block only after Setup has supplied a
 * tracker.
 */
using System;
using System.Collections.Generic;
using Common.Nexus;
using Common.Objects;
using BelriNex.Model.Config;
using BelriNex.Model.Types;

namespace BelriNex.Model.Clan
{
	[Dto]
	public class ClanWarStatus
	{
		/// <summary>
		/// Set by Setup. It is null in copies made by FutureRating, so previews flag no block.
		/// </summary>
		private IModifiedBlocks _modified;

		[Version(1, 0)]
		public ObjectId Id;
		[Version(2, 0)]
		public IList<ObjectId> PastWars = new List<ObjectId>();
		public DateTime End;
		[Version(3, 0)]
		public int[] Points;
		[Version(4, 0)]
		public int WinRating;
		public DateTime WinRatingChange;
		public int TotalPoints;
		public int TotalWins;
		public int TotalWars;

		[Version(5, 0)]
		public int LastPointsAvg;
		public int LeagueCounter; // passing Leagues
		public int PrevPoints;
		[Version(6, 0)]
		public int[] LastRatings;
		/// <summary>
		/// Weights in tenths, from the newest value to the oldest: the current average counts 1.7x,
		/// then 1.3x, 0.7x and 0.3x. The old set, used while Version is 0, counts every entry at
		/// 1.0x.
		/// </summary>
		private readonly int[] _weights = { 17, 13, 7, 3 };
		private readonly int[] _weightsOld = { 10, 10, 10, 10 };

		[Version(7, 0)]
		public int PlaceInRating;
		public int PrevPlaceInRating;

		[Version(8, 0)]
		public int Version;

		[Version(9, 0)]
		public Weapon[] Reserve;

		public const int MaxLeague = 5;
		private const int RatingsHistory = 4;

		/// <summary>
		/// Three counter steps per league, clamped to 0-5; counter 7 gives league 2 and counter 16
		/// gives league 5.
		/// </summary>
		public int League { get { return MathUtils.Clamp(LeagueCounter / 3, 0, MaxLeague); } }

		public void Setup(IModifiedBlocks modified)
		{
			_modified = modified;
		}

		public int ParticipantPoints(int index)
		{
			return Points == null || index < 0 || index >= Points.Length ? 0 : Points[index];
		}

		public int CurrentWinRating()
		{
			// A rating of zero or below is returned unchanged. A positive rating loses 100 per
			// full week counted after the first day since WinRatingChange, never going below 0;
			// after 16 days, (16 - 1) / 7 = 2 weeks, so 200 is subtracted.
			if (WinRating <= 0)
				return WinRating;
			var drift = (int)((DateTime.UtcNow - WinRatingChange).TotalDays - 1.0) / 7;
			return drift > 0 ? Math.Max(0, WinRating - drift * 100) : WinRating;
		}

        public override string ToString()
		{
			return string.Format("{{Id: {0}, End: {1}, PastWars: {2}, Points: {3}}}", Id, End, PastWars, Points.Enumerable());
		}

		/// <summary>
		/// Sum of the current LastPointsAvg at weights[0] and the stored history at weights[1]
		/// onward, with each term divided by 10 separately. With a full history [a,b,c,d], the
		/// oldest value a is dropped and the result is b*3/10 + c*7/10 + d*13/10 + avg*17/10.
		/// </summary>
		public int ClanWarRating
		{
			get
			{
				var weights = Version == 0 ? _weightsOld : _weights;
				if (LastRatings.IsNullOrEmpty())
					return LastPointsAvg * weights[0] / 10;
				if (LastRatings.Length < RatingsHistory)
					return SumRating(0, LastRatings.Length, weights, 1) + LastPointsAvg * weights[0] / 10;
				return SumRating(1, LastRatings.Length - 1, weights, 1) + LastPointsAvg * weights[0] / 10;
			}
		}

		/// <summary>
		/// The same weighting shifted back one war: the newest stored rating takes weights[0], so
		/// with [a,b,c,d] the result is a*3/10 + b*7/10 + c*13/10 + d*17/10.
		/// </summary>
		public int ClanWarRatingPrev
		{
			get
			{
				if (LastRatings.IsNullOrEmpty())
					return 0;
				var weights = Version == 0 ? _weightsOld : _weights;
				return SumRating(0, LastRatings.Length, weights, 0);
			}
		}

		public int Stability
		{
			get
			{
				// Applies only to counters 6-16. Within a league the remainder 0 gives -1 (about
				// to drop), 1 gives 0, and 2 gives +1 (about to rise).
				return LeagueCounter < 17 && LeagueCounter >= 6 ? LeagueCounter % 3 - 1 : 0;
			}
		}

		/// <summary>
		/// The weight index counts back from the newest element, so the last one summed gets
		/// weights[ofs]. Callers keep ofs + cnt within the four weights.
		/// </summary>
		private int SumRating(int from, int cnt, int[] weights, int ofs)
		{
			var sum = 0;
			for (var i = from; i < from + cnt; i++)
				sum += LastRatings[i] * weights[from + cnt - 1 - i + ofs] / 10;
			return sum;
		}

		public ClanWarStatus FutureRating(int place, int points)
		{
			// MemberwiseClone shares the arrays, so LastRatings is copied because Add changes it
			// in place. Points and Reserve stay shared, and Add does not touch them.
			var future = (ClanWarStatus)MemberwiseClone();
			future.PastWars = null;
			future._modified = null;
			if (LastRatings != null)
			{
				future.LastRatings = new int[LastRatings.Length];
				Array.Copy(LastRatings, future.LastRatings, LastRatings.Length);
			}
			future.Add(place, points);
			return future;
		}

		public void Add(int place, int points)
		{
			// Stamping Version 2 switches the rating properties to the newer weights. PrevPoints
			// keeps the raw points, even negative ones, while the totals use points clamped to 0.
			Version = 2;
			PrevPoints = points;
			++TotalWars;
			points = Math.Max(0, points);
			TotalPoints += points;
			if (place == 1)
				++TotalWins;
			if (LastPointsAvg < 0)
				LastPointsAvg = 0;
			// A null history starts out empty without storing the previous average. Otherwise the
			// previous average is appended until four are held, and after that the oldest is
			// shifted out.
			if (LastRatings == null)
				LastRatings = new int[0];
			else if (LastRatings.Length < RatingsHistory)
				ArrayUtils.Add(ref LastRatings, LastPointsAvg);
			else
			{
				Array.Copy(LastRatings, 1, LastRatings, 0, LastRatings.Length - 1);
				LastRatings[LastRatings.Length - 1] = LastPointsAvg;
			}
			LastPointsAvg = points <= 0 ? 0 : points;
			var drift = CurrentWinRating();
			// The place maps to +3, +1, -1 or -3 for places 1 to 4. Times 60, this is added to the
			// decayed rating and clamped to ±1000; for example, a decayed 500 and place 1 give
			// 680.
			var addition = (2 - (place - 1)) * 2 - 1;
			WinRating = MathUtils.Clamp(drift + addition * 60, -1000, 1000);
			WinRatingChange = DateTime.UtcNow;
			// 16 is league 5 at remainder 1. A counter above it is capped before moving.
			const int max = MaxLeague * 3 + 1;
			if (LeagueCounter > max) LeagueCounter = max;
			// Places 1 and 2 raise the counter and skip multiples of 3: 4 becomes 5, and 5 becomes
			// 7 (via 6). Other places lower it and skip remainder 2: 5 becomes 3 (via 4), and 3
			// becomes 2, which is league 0 at remainder 2.
			if (place == 1 || place == 2)
			{
				if (LeagueCounter % 3 == 0)
					++LeagueCounter;
				++LeagueCounter;
				if (LeagueCounter % 3 == 0)
					++LeagueCounter;
				if (LeagueCounter > max)
					LeagueCounter = max;
			}
			else
			{
				if (LeagueCounter % 3 == 2)
					--LeagueCounter;
				--LeagueCounter;
				if (LeagueCounter < 0)
					LeagueCounter = 0;
			}
			Modified();
		}

		public void SetPlace(int place)
		{
			PrevPlaceInRating = PlaceInRating;
			PlaceInRating = place;
			Modified();
		}

		public void ResetReserve()
		{
			Reserve = null;
			Modified();
		}

		public void AddToReserve(Config.Config config, int unitId, int level, int count = 1)
		{
			var w = new Weapon(WeaponType.Unit, unitId, level, count);
			Insert(config, ref Reserve, w);
			Modified();
		}

		/// <summary>
		/// Returns true if any entry has a positive count. Entries with a zero count are still
		/// passed to Insert.
		/// </summary>
		public bool AddToReserve(Config.Config config, Weapon[] reserve)
		{
			if (reserve != null)
			{
				var added = false;

				foreach (var w in reserve)
				{
					added |= w.Count > 0;
					AddToReserve(config, w.DescriptionId, w.Level, w.Count);
				}
				return added;
			}
			return false;
		}

		private void Modified()
		{
			if (_modified != null)
				_modified.Set((int)ClanBlock.War);
		}

        /// <summary>
        /// Fills up to a weight limit using two passes. The first pass considers only units whose
        /// priority bit is set, the second considers any unit. Each round takes the first entry
        /// that fits and has stock, and moves min(limit / cost, count) of it; with limit 10, cost 3
        /// and count 5, it moves 3 and leaves a limit of 1. The result is null when nothing moved,
        /// and emptied entries are removed from Reserve.
        /// </summary>
        public Weapon[] ChangeUserReserve(Config.Config config, long reservePriorities, int limit)
        {
            if (Reserve.IsNullOrEmpty()) return null;
            Weapon[] tmp = null;
            for (var pass = 0; pass < 2; pass++)
            {
                while (limit > 0)
                {
                    var any = false;
                    for (var i = 0; i < Reserve.Length; i++)
                    {
                        var res = Reserve[i];
                        var cost = config.Unit[res.DescriptionId].Weight;

                        if (!(pass == 1 || (reservePriorities & PriorityBit(res.DescriptionId)) != 0) || !(cost <= limit && res.Count > 0))
                            continue;
                        var cpy = res;
                        var cnt = Math.Min(limit / cost, res.Count);
                        cpy.Count = cnt;
                        Insert(config, ref tmp, cpy);
                        Reserve[i].Count -= cnt;
                        limit -= cost * cnt;
                        any = true;
                        break;
                    }
                    if (!any)
                        break;
                }
            }
            ArrayUtils.Filter(ref Reserve, w => w.Count > 0);
            return tmp;
        }
        
        /// <summary>
        /// The bit is the description id minus one, so id 1 uses bit 0 and id 3 uses bit 2 (value
        /// 4).
        /// </summary>
        public static long PriorityBit(int descriptionId)
        {
            return 1L << (descriptionId - 1);
        }

        /// <summary>
        /// Keeps the list ordered by descending level cost, with ties broken by descending
        /// DescriptionId and then descending Level. An entry with the same id and level has its
        /// count increased instead of gaining a duplicate. A list with costs [50, 20] takes a
        /// cost-30 weapon at index 1.
        /// </summary>
        public static void Insert(Config.Config config, ref Weapon[] list, Weapon weapon)
        {
            var cost = config.UnitLevelCost(weapon.DescriptionId, weapon.Level);
            if (list == null)
                list = new [] { weapon }; 
			else
			{
				var inserted = false;
				for (var i = 0; i < list.Length; i++)
				{
					var res = list[i];
					if (weapon.DescriptionId == res.DescriptionId && weapon.Level == res.Level)
					{
						list[i].Count += weapon.Count;
						inserted = true;
						break;
					}
					var rcost = config.UnitLevelCost(res.DescriptionId, res.Level);
					if (cost <= rcost && !(cost == rcost &&
					                      (weapon.DescriptionId > res.DescriptionId || weapon.DescriptionId == res.DescriptionId && weapon.Level > res.Level))) continue;
					ArrayUtils.Insert(ref list, i, weapon);
					inserted = true;
					break;
				}
				if (!inserted)
					ArrayUtils.Add(ref list, weapon);
			}
		}
	}
}
