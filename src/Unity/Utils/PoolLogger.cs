/*
 * Collects per-prefab statistics fed by PoolManager: the lowest and highest idle count seen, and
 * how many objects had to be added because the pool ran dry. GetStatistics prints one line per
 * prefab, sorted by name with ordinal comparison.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

namespace Unity.Utils {
	public class PoolLogger {
		readonly Dictionary<GameObject,Stat> _logger;

		public PoolLogger() {
			_logger = new Dictionary<GameObject,Stat>();
		}

		public void InitCountObjectsInPool(GameObject prefab, int count) {
			GetLogger(prefab).InitCount(count);
		}

		public void UpdateCountObjectsInPool(GameObject prefab, int count) {
			GetLogger(prefab).UpdateCount(count);
		}

		public void IncreasedObjectsInPool(GameObject prefab, int incCount) {
			GetLogger(prefab).IncreasedCount(incCount);
		}

		public string GetStatistics() {
			var sb = new StringBuilder();
			sb.AppendLine("(format: \"Prefab name\", Min/Max - wait in pool , Increased - not enought in pool and instantiate new objects)");
			var prefabs = _logger.Keys.ToList();
			prefabs.Sort(delegate(GameObject a, GameObject b) {
				return string.CompareOrdinal(a.name, b.name);
			});
			foreach (var prefab in prefabs) {
				sb.AppendLine("\"" + prefab.name + "\" " + _logger[prefab]);
			}
			return sb.ToString();
		}

		Stat GetLogger(GameObject prefab) {
			Stat res;
			if (!_logger.TryGetValue(prefab, out res)) {
				res = new Stat();
				_logger.Add(prefab, res);
			}
			return res;
		}

		class Stat {
			/// <summary>
			/// Starts at int.MaxValue so the first count replaces it. If only IncreasedCount was
			/// ever called, it prints as int.MaxValue.
			/// </summary>
			int _minCount = int.MaxValue;
			int _maxCount;
			int _increased;
			bool _updated;

			public void InitCount(int count) {
				// Before any update, an init count resets both min and max. Once an update has
				// happened, it is folded in like any other count, so reinitialising cannot erase a
				// recorded extreme.
				if (_updated) {
					UpdateCount(count);
				}
				else {
					_minCount = _maxCount = count;
				}
			}

			public void UpdateCount(int count) {
				_updated = true;
				if (_minCount > count) _minCount = count;
				if (_maxCount < count) _maxCount = count;
			}

			public void IncreasedCount(int count) {
				_updated = true;
				_increased += count;
			}

			public override string ToString() {
				// Increased is printed only when it is non-zero.
				return _increased != 0 ?
					string.Format("Min={0}, Max={1}, Increased={2}", _minCount, _maxCount, _increased) :
					string.Format("Min={0}, Max={1}", _minCount, _maxCount);
			}
		}
	}
}
