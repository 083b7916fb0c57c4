using System.Collections.Generic;

namespace Unity.Utils {
    
    /// <summary>
    /// Keeps an ordered list of components and looks them up by runtime type. A lookup returns the
    /// first match, every match lazily, or every match copied into a caller's list. Removal can
    /// also call Destroy on entries that implement IDestroyableComponent.
    /// </summary>
    public class Container<TComponent>
    {
        readonly List<TComponent> _components;

        public Container(int capacity = 2)
        {
            _components = new List<TComponent>(capacity);
        }

        public bool IsEmpty => _components.Count == 0;
        public int Count => _components.Count;
        
        /// <summary>
        /// Returns its argument with its own static type, so a caller can add an object and keep a
        /// typed reference in one expression.
        /// </summary>
        public TObject Add<TObject>(TObject component) where TObject : TComponent
        {
            _components.Add(component);
            return component;
        }

        /// <summary>
        /// Same as Add, but a null component is not stored; the null is still returned.
        /// </summary>
        public TObject CheckedAdd<TObject>(TObject component) where TObject : TComponent
        {
            if (component != null)
                _components.Add(component);
            return component;
        }
        
        public TObject Get<TObject>() where TObject : class
        {
            for (var i = 0; i < _components.Count; ++i)
            {
                var temp = _components[i] as TObject;
                if (temp != null)
                    return temp;
            }
            return null;
        }

        /// <summary>
        /// Returns the live list rather than a copy, so changes made through it change the
        /// container.
        /// </summary>
        public IList<TComponent> GetAllComponents()
        {
            return _components;    
        }
        
        public IEnumerable<TObject> AllOf<TObject>() where TObject : class
        {
            // Entries are read by index as iteration proceeds, so adding or removing components
            // while enumerating changes what is visited instead of throwing.
            for (var i = 0; i < _components.Count; ++i)
            {
                var temp = _components[i] as TObject;
                if (temp != null)
                    yield return temp;
            }
        }

        public void GetAllOf<TObject>(IList<TObject> result) where TObject : class
        {
            result.Clear();
            for (int i = 0, l = _components.Count; i < l; ++i)
            {
                var temp = _components[i] as TObject;
                if (temp != null)
                    result.Add(temp);
            }
        }

        public void Remove<TObject>(TObject obj, bool destroy = true) where TObject : TComponent
        {
            // Only the first equal entry is removed, and Destroy is still called when obj was not
            // in the list.
            _components.Remove(obj);
            if (destroy)
            {
                var comp = obj as IDestroyableComponent;
                comp?.Destroy();
            }
        }

        public void RemoveAllOf<TObject>(bool destroy = true) where TObject : class
        {
            var i = _components.Count;
            // Walking from the end means RemoveAt only shifts entries that were already visited.
            while (i-- > 0)
            {
                if (_components[i] is TObject)
                {
                    if(destroy)
                    {
                        var comp = _components[i] as IDestroyableComponent;
                        comp?.Destroy();
                    }
                    _components.RemoveAt(i);
                }
            }
        }
    }
}
