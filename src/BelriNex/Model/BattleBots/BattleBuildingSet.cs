/*
 * Groups a battle's buildings by description id and tracks how many remain as they are destroyed.
 * The constructor pairs each building with its nearest neighbour, asks the subclass to wrap the
 * pair in an IBuildingInfo, and files it both per description id and per building index.
 * OnBuildingDestroyed drops entries from the per-description lists and updates the count and
 * per-mille share that the query helpers read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Geometry;
using BelriNex.Model.Battle;
using BelriNex.Model.Config;
using Common.Nexus;

namespace BelriNex.Model.BattleBots
{
	abstract class BattleBuildingSet : IBuildingSet
	{
		public readonly int InitialBuildingsNum;

		// чтобы не плодить массивы на каждый чих, используем thread static переменную
		// Tmp должен быть инициализирован внутри потока перед использованием!
		[ThreadStatic]
		protected static List<IBuildingInfo> Tmp;

		public abstract IBuildingInfo Empty { get; }

		protected abstract IBuildingInfo GetBuildingInfo(BattleBuilding bld, BattleBuilding nextBld);

		/// <summary>
		/// Lists shrink on destruction, and a description id is removed with its last building, so
		/// a present key means at least one live building of that kind.
		/// </summary>
		protected readonly Dictionary<int, List<IBuildingInfo>> Infos = new Dictionary<int, List<IBuildingInfo>>();
		protected readonly Dictionary<int, IBuildingInfo> Id2Bld = new Dictionary<int, IBuildingInfo>();

		protected BattleBuildingSet(List<BattleObject> towers)
		{
			var nPoints = ClosestBuildings(towers);
			for (int i = 0; i < towers.Count; i++) {
				BattleObject bld = towers[i];
				var tow = (BattleBuilding) bld;
				int nPointInd = nPoints[i];
				var nPoint = nPointInd < 0 ? null : (BattleBuilding) towers[nPointInd];

				int descid = tow.Description.DescriptionId;
				IBuildingInfo binfo = GetBuildingInfo(tow, nPoint);

				// add new info
				if (!Infos.TryGetValue(descid, out Tmp))
				{
					Tmp = new List<IBuildingInfo>();
					Infos[descid] = Tmp;
				}
				Tmp.Add(binfo);
				Id2Bld[tow.Index] = binfo;
			}
			InitialBuildingsNum = BuildingsNum = towers.Count;
			AliveBuildingsCoef = 1000;
		}

		public IEnumerable<IBuildingInfo> Buildings { get { return Id2Bld.Values; } }
		public int BuildingsNum { get; private set; }
		public int AliveBuildingsCoef { get; private set; }		// normed share (per mille) of towers left

		/// <summary>
		/// Fills res with each point's nearest other point by SMagnitude, checking each pair once
		/// so pair (i,j) updates both ends. Strict comparison keeps the earliest index on ties.
		/// With fewer than two points res stays as given, so ClosestBuildings leaves -1. Example: x
		/// = 0, 3, 10 gives res = [1, 0, 1].
		/// </summary>
		static void NearestPoints(IList<FVector> points, IList<int> res)
		{
			var minDists = new int[points.Count];
			minDists.Fill(Int32.MaxValue);

			if (points.Count > 1)
			{
				for (int i = 0; i < points.Count; i++)
				{
					FVector p1 = points[i];
					int minPoint = res[i];
					// res[i] may already hold an earlier index that was set while that index
					// scanned its pairs.
					int minDist = minPoint < 0 ? Int32.MaxValue : minDists[i];

					for (int j = i + 1; j < points.Count; j++)
					{
						int dist = (p1 - points[j]).SMagnitude.IntValue;
						if (dist < minDist)
						{
							minDist = dist;
							minPoint = j;
						}
						if (dist < minDists[j])
						{
							res[j] = i; minDists[j] = dist;
						}
					}
					res[i] = minPoint; minDists[i] = minDist;
				}
			}
		}

		static int[] ClosestBuildings(List<BattleObject> blds)
		{
			int bCount = blds.Count;
			var bPoss = new FVector[bCount];
			var nPoints = new int[bCount];

			for (int i = 0; i < bCount; i++)
			{
				bPoss[i] = blds[i].Position;
				nPoints[i] = -1;
			}
			NearestPoints(bPoss, nPoints);

			return nPoints;
		}

		public IBuildingInfo GetBuildingInfo(int id)
		{
			IBuildingInfo res;
			return !Id2Bld.TryGetValue(id, out res) ? null : res;
		}

		public void OnBuildingDestroyed(BattleBuilding b)
		{
			int descid = b.Description.DescriptionId;
			if (Infos.TryGetValue(descid, out Tmp))
			{
				// this will almost always work
				for (int i = 0; i < Tmp.Count; i++)
					if (Tmp[i].Id == b.Index)
					{
						if (Tmp.Count == 1) Infos.Remove(descid);
						else Tmp.RemoveAt(i);

						--BuildingsNum;
						// Example: 10 initial buildings with 7 left gives 700.
						AliveBuildingsCoef = (BuildingsNum * 1000) / InitialBuildingsNum;
						break;
					}
			}
		}

		public int SDistToOtherBuildings(FVector pos, IBuildingInfo tow)
		{
			return 
				(from tower in Buildings
				 where tower != tow
				 select (tower.Position - pos).SMagnitude.IntValue)
				.Sum();
		}

		public FVector AveragePos()
		{
			if (BuildingsNum == 0) return FVector.Zero;

			// Sums only the buildings still listed in Infos, matching BuildingsNum.
			FVector all = Infos.Values.SelectMany(l => l).Aggregate(FVector.Zero, (current, e) => current + e.Position);
			return all / BuildingsNum;
		}
	}
}
