/*
 * Creates a single instance of Prefab as a child of this object.
 */
using UnityEngine;

namespace Unity.Utils.Animations
{
    public class InstantiateOnStart : InstantiateBase
    {
        public GameObject Prefab;
        public bool ResetPosition = true;
        private GameObject _object;


        public override GameObject PrefabLink => Prefab;


        public void Start()
        {
            DoInstantiate();
        }


        protected override void DoInstantiate()
        {
            // The null check means repeated calls from Awake, Start or PreInstantiate create one
            // child; a destroyed child compares equal to null and is created again.
            if (_object == null && Prefab != null)
            {
                _object = Instantiate(Prefab, transform, false);
                if (ResetPosition)
                {
                    // Discards the prefab's own local offset and rotation.
                    _object.transform.localPosition = Vector3.zero;
                    _object.transform.localRotation = Quaternion.identity;
                }
            }
        }
    }
}
