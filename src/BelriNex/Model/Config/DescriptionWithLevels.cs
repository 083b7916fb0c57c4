using System;
using System.Collections.Generic;
using System.Text;

namespace BelriNex.Model.Config {
    /// <summary>
    /// Description with per-level data held in an array whose slot 0 is an unused placeholder, so
    /// level n is at index n. Setting Levels rebuilds the array and notifies subclasses through
    /// LevelsChanged.
    /// </summary>
    public abstract class DescriptionWithLevels<TLevel> : Description
    {
        private TLevel[] _levels;
	    
	    public abstract TLevel CreateLevel();

		public int MaxLevel { get { return _levels.Length - 1; } }
		/// <summary>
		/// Clamps the request into 1..MaxLevel: with 5 levels, Level(0) or a negative gives level 1
		/// and Level(99) gives level 5. With no levels set, the index becomes 0 and the default
		/// placeholder is returned.
		/// </summary>
		public TLevel Level(int level) { return _levels[Math.Min(Math.Max(1, level), _levels.Length - 1)]; }
		
		public IEnumerable<TLevel> Levels { 
			get {
				// Starts at 1 to skip the placeholder.
				for(int i = 1; i != _levels.Length; i++)
					yield return _levels[i];
			}
			set {
				var levels = new List<TLevel> { default(TLevel) };
				foreach(var level in value)
					levels.Add(level);
				_levels = levels.ToArray();
				LevelsChanged();
			}
		}

		protected virtual void LevelsChanged() {}
		
		protected override void AppendFields(StringBuilder sb) {
			base.AppendFields(sb);
			// Prints -1 before Levels has been set, so MaxLevel is never read from a null array.
			sb.Append(",max level=").Append(_levels == null ? -1 : MaxLevel);
		}
	}
}
