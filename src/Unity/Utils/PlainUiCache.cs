/*
 * Reuses UI objects across repeated drawing passes. LoopBegin resets the cursor, each LoopGet
 * hands out the next cached object after calling Reinit, or asks the factory for a new one,
 * passing the current index. LoopEnd hides whatever the pass did not reach.
 */
using System;
using System.Collections.Generic;

namespace Unity.Utils {
	public class PlainUiCache<TObject> where TObject: IUiCacheable {
		readonly Func<int,TObject> _factory;
		readonly List<TObject> _objects = new List<TObject>();

		public PlainUiCache(Func<int,TObject> factory) {
        	_factory = factory;
        }
        public int Count { get; private set; }
		public int Total { get { return _objects.Count; } }
		public bool IsReadOnly { get { return true; } }

		public void LoopBegin() {
        	Count = 0;
        }

        public TObject LoopGet() {
        	TObject model;
            if (Count >= _objects.Count) {
                model = _factory.Invoke(Count);
                _objects.Add(model);
            } else {
                model = _objects[Count];
                model.Reinit();
            }
            Count += 1;
        	return model;
        }

        public void LoopEnd() {
            // Objects past Count stay cached for later passes. They are hidden, not removed, so
            // Total never shrinks.
            for (var i = Count; i < _objects.Count; ++i) {
            	_objects[i].Hide();
            }
        }

        public TObject this[int i] { get {
        	return _objects[i];
        }}
	}
}
