/*
 * Holds a voyage's position, route points, return route, work value and timestamps as a value type
 * with equality, hashing and a readable dump. Equality compares every field except Rows, which
 * only sets the grid size used to render cells in ToString.
 */
using System;
using System.Linq;
using Common.Geometry;
using Common.Nexus;
using BelriNex.Model.Config;

namespace BelriNex.Model.Pve
{
	[Dto]
	public struct PveState : IEquatable<PveState>
	{
		public int Rows;
		public Vector Position;
		public DateTime Start;
		public Vector[] Points;
		public int PointIndex;
		public Vector[] Return;
		public int Work;
		public DateTime Stop;
		public DateTime FullStop;

		/// <summary>
		/// Points and Return are compared element by element, so two separate arrays with the same
		/// cells count as equal.
		/// </summary>
		public bool Equals(PveState other)
		{
			return Position.Equals(other.Position) && Start.Equals(other.Start) &&
					Points.SequenceEqual(other.Points) && PointIndex == other.PointIndex &&
					Return.SequenceEqual(other.Return) && Work == other.Work && Stop.Equals(other.Stop) && FullStop.Equals(other.FullStop);
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj))
				return false;
			return obj is PveState && Equals((PveState)obj);
		}

		/// <summary>
		/// Mixes fields with multiply-by-397 and xor; unchecked lets the multiplication wrap on
		/// overflow instead of throwing. Stop and FullStop are not mixed in.
		/// </summary>
		public override int GetHashCode()
		{
			unchecked
			{
				var hashCode = Position.GetHashCode();
				hashCode = (hashCode*397) ^ Start.GetHashCode();
				hashCode = (hashCode*397) ^ (Points == null ? 0 : Points.GetHashCode());
				hashCode = (hashCode*397) ^ PointIndex;
				hashCode = (hashCode*397) ^ (Return == null ? 0 : Return.GetHashCode());
				hashCode = (hashCode*397) ^ Work;
				return hashCode;
			}
		}

		public static bool operator ==(PveState left, PveState right)
		{
			return left.Equals(right);
		}

		public static bool operator !=(PveState left, PveState right)
		{
			return !left.Equals(right);
		}

		/// <summary>
		/// Renders Position and every point of both routes as map cells using Rows, and times in
		/// debug form.
		/// </summary>
		public override string ToString()
		{
			return string.Format("{{Position: {0}, Start: {1}, Points: {2}, PointIndex: {3}, Return: {4}, Work: {5}, Stop: {6}, FullStop: {7}}}", PveMapConfig.RenderCell(Rows, Position), StringUtils.ToDebugString(Start), Output.Enumerable(Points.Select(RenderCell)), PointIndex, Output.Enumerable(Return.Select(RenderCell)), Work, StringUtils.ToDebugString(Stop), StringUtils.ToDebugString(FullStop));
		}

		private string RenderCell(Vector v)
		{
			return PveMapConfig.RenderCell(Rows, v);
		}
	}
}
