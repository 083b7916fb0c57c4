/*
 * Generic read-only wrapper that holds one ScriptableObject and exposes it through Data.
 */
using UnityEngine;

namespace WELVALIO {

  public class StaticData<T>  where T: ScriptableObject {
    readonly T _scObj;

    public StaticData (T scriptableObject) {
      _scObj = scriptableObject;
    }

    public T Data { get { return _scObj; } }
  } // class
} // namespace
