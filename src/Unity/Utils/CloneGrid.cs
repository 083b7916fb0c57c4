/*
 * Fills the object with a Rows by Cols grid of Prefab copies on the local XZ plane, centred on its
 * origin and Distance apart. Update compares the inspector values with the clamped values used for
 * the last build. On any difference it destroys all previous copies and builds the grid again. The
 * stored values start at zero, so the first Update with default settings builds the grid.
 */
namespace Unity.Utils
{
    using global::System;
    using UnityEngine;

    public class CloneGrid : MonoBehaviour
    {
        public GameObject Prefab;
        public int Cols = 10;
        public int Rows = 10;
        public float Distance = 1f;
        public bool StaticBatching;

        private GameObject[] _createdObjects;
        private int _lastCols;
        private int _lastRows;
        private float _lastDistance;
        private void RecreateObjects()
        {
            _lastCols = Mathf.Clamp(Cols, 1, 1000);
            _lastRows = Mathf.Clamp(Rows, 1, 1000);
            _lastDistance = Mathf.Clamp(Distance, 0.001f, 1000);
            
            if (_createdObjects != null)
                foreach (var item in _createdObjects)
                    UnityEngine.Object.Destroy(item);
            _createdObjects = new GameObject[_lastCols * _lastRows];
            var parent = transform;
            for (var row = 0; row < _lastRows; ++row)
                for (var col = 0; col < _lastCols; ++col){
                    // Subtracting half the count centres the grid: with 4 columns and Distance 1
                    // the x positions are -1.5, -0.5, 0.5 and 1.5.
                    var position = new Vector3(
                        _lastDistance * (col - _lastCols / 2f + 0.5f), 
                        0, 
                        _lastDistance * (row - _lastRows / 2f + 0.5f));
                    var obj = UnityEngine.Object.Instantiate(@Prefab);
                    obj.transform.parent = parent;
                    obj.transform.localPosition = position;
                    obj.transform.localRotation = Quaternion.identity;

                    _createdObjects[row * _lastCols + col] = obj;
                }
            if (StaticBatching)
                StaticBatchingUtility.Combine(this.gameObject);
        }

        public void Update()
        {
            if (_lastCols != Cols || _lastRows != Rows || _lastDistance != Distance)
                this.RecreateObjects();
        }

        
    }
}
