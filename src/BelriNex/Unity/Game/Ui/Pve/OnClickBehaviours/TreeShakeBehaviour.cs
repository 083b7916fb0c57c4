/*
 * Colliders and Trees are matched by index. A click finds the tree that belongs to the clicked
 * collider and, if the tree is active, shakes it for Duration seconds. Update moves the tree
 * toward a random point within 0.05 along local X of its start position at 0.8 units per second,
 * choosing a new point each time it arrives. After the time is up, the component disables itself
 * and OnDisable puts the tree back at its recorded position. Effects are spawned at the clicked
 * collider's centre.
 */
using UnityEngine;

namespace BelriNex.Unity.Game.Ui.Pve.OnClickBehaviours
{
    public class TreeShakeBehaviour : MonoBehaviour, IPveClickBehaviour
    {
        #region Fields
        public float Duration = 0.3f;
        private float _endTime;

        public GameObject[] EffectsPrefabs;

        private Vector3 _pivot;
        private Vector3 _nextPos;
        private const float ShakeSpeed = 0.8f;

        public BoxCollider[] Colliders;
        public GameObject[] Trees;

        private Transform _currentTree;
        private BoxCollider _currentCollider;
        #endregion

        public void Update()
        {
            // _endTime is 0 while idle, so this check only ends a shake that Run started.
            if (_endTime > 0f && _endTime < Time.time)
            {
                enabled = false;
                return;
            }
            if (_currentTree != null)
            {
                // A squared distance of 0.00001 is about 0.003 units; the next point is chosen
                // when the tree is that close.
                if ((_currentTree.transform.localPosition - _nextPos).sqrMagnitude <= 0.00001f)
                {
                    SetNextPos();
                }
                _currentTree.transform.localPosition = Vector3.MoveTowards(_currentTree.transform.localPosition, _nextPos, ShakeSpeed * Time.deltaTime);
            }
        }

        public void Run(Collider targetCollider)
        {
            // A click while a tree is shaking is ignored, so only one tree shakes at a time.
            if (enabled)
            {
                return;
            }
            _currentCollider = null;
            _currentTree = null;
            for (var i = 0; i < Colliders.Length; i++)
            {
                if (targetCollider == Colliders[i])
                {
                    _currentTree = Trees[i].transform;
                    // An inactive tree stops the lookup with no shake and no effects.
                    if (!_currentTree.gameObject.activeInHierarchy)
                    {
                        return;
                    }
                    _currentCollider = Colliders[i];
                    break;
                }
            }
            if (_currentTree != null)
            {
                _endTime = Time.time + Duration;
                // The start position is recorded here so OnDisable can restore it.
                _pivot = _currentTree.transform.localPosition;
                SetNextPos();
                ShowEffects();
                enabled = true;
            }
        }

        public void OnDisable()
        {
            // Cleared so that enabling the component again does not end at once with an old timer.
            _endTime = 0;
            if (_currentTree != null)
            {
                _currentTree.transform.localPosition = _pivot;
            }
            _nextPos = _pivot;
        }

        private void SetNextPos()
        {
            // The offset is along local X only, up to 0.05 to either side of the pivot.
            _nextPos = _pivot + Vector3.right * Random.Range(-0.05f, 0.05f);
        }

        private void ShowEffects()
        {
            if (EffectsPrefabs == null)
            {
                return;
            }
            var poolsExist = Share.Pools != null && Share.Pools.PvePool != null;
            for (var i = 0; i < EffectsPrefabs.Length; i++)
            {
                var effect = (!poolsExist) ?
                    Instantiate(EffectsPrefabs[i]) :
                    Share.Pools.PvePool.GetFromPool(EffectsPrefabs[i], 1);
                // The collider centre is converted with this object's transform.
                effect.transform.position = transform.TransformPoint(_currentCollider.center);
            }
        }

        #region Impliment IPveClickBehaviour
        bool IPveClickBehaviour.enabled
        {
            get { return enabled; }
            set { enabled = value; }
        }
        #endregion
    }
}
