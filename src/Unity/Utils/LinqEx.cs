/*
 * Extension methods over sequences of Container objects. AllOf flattens each container's own AllOf
 * results into one lazy sequence. The DestroyAll overloads call Destroy on every component
 * implementing IDestroyableComponent, either in one container or across a whole sequence of
 * containers.
 */
using System.Collections.Generic;

namespace Unity.Utils
{
    public static class ComponentUtils
    {
        /// <summary>
        /// An iterator, so nothing runs until enumeration. The using blocks dispose both
        /// enumerators even if the caller stops early.
        /// </summary>
        public static IEnumerable<TObject> AllOf<TObject> (this IEnumerable<Container<IComponent>> list) where TObject:class
        {
            using (var it = list.GetEnumerator ()) {
                while (it.MoveNext ()) {
                    var cit = it.Current;
                    using (var oit = cit.AllOf<TObject> ().GetEnumerator ()) {
                        while (oit.MoveNext ()) {
                            yield return oit.Current;
                        }
                    }
                }
            }
        }
    }

    public static class DestroyableComponentUtils
    {
        public static void DestroyAll<TComponent> (this Container<TComponent> container)
        {
            var list = container.GetAllComponents();
            for (var i=0; i<list.Count; i++) {
                    // Components that do not implement IDestroyableComponent come out of the cast
                    // as null and are skipped.
                    var d = list[i] as IDestroyableComponent;
                    if (null != d) {
                        d.Destroy();
                    }
            }
        }

        public static void DestroyAll (this IEnumerable<Container<IComponent>> list)
        {
            // Goes through AllOf above, so containers are visited in order and each component is
            // destroyed as soon as it is yielded.
            using (var it = list.AllOf<IDestroyableComponent>().GetEnumerator ()) {
                while (it.MoveNext()) {
                    var c = it.Current;
                    c.Destroy();
                }
            }
        }
    }
}
