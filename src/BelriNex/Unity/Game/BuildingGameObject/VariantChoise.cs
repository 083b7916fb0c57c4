using System.Collections.Generic;
using UnityEngine;

namespace BelriNex.Unity.Game.BuildingGameObject {
    /// <summary>
    /// Компонента включает один из вариантов отображения объектов
    /// </summary>
    public class VariantChoise : MonoBehaviour {
        /// <summary>
        /// Вариант 1
        /// </summary>
		public GameObject[] Variant1;

        /// <summary>
        /// Вариант 2
        /// </summary>
        public GameObject[] Variant2;
        
        /// <summary>
        /// Вариант 3
        /// </summary>
        public GameObject[] Variant3;
		
		/// <summary>
		/// Вариант исполнения для всех
		/// </summary>
		public static int Variant {
			get {
				return _variant;
			}
			set {
				// Setting the same value does nothing, so components are not toggled needlessly.
				if (_variant == value) {
					return;
				}
				_variant = value;
				foreach (var comp in Registered.ToArray()) {
					// Destroyed Unity objects compare equal to null and are skipped until
					// OnDestroy removes them.
					if (comp != null) {
						comp.UpdateVariant();
					}
				}
			}
		}

		public void Awake() {
			Register(this);
			// Applied on Awake so an object created after the last change still shows the current
			// variant.
			UpdateVariant();
		}
		
		public void OnDestroy() {
			UnRegister(this);
		}

        /// <summary>
        /// Обновить вариант отображения
        /// </summary>
        public void UpdateVariant() {
			// Each group is switched separately; a variant other than 1, 2 or 3 hides all three
			// groups.
			UpdateVariant(Variant1, _variant == 1);
			UpdateVariant(Variant2, _variant == 2);
			UpdateVariant(Variant3, _variant == 3);
		}

        /// <summary>
        /// Включить/выключить объекты
        /// </summary>
        /// <param name="objects">Объекты</param>
        /// <param name="visible">Видим</param>
		private void UpdateVariant(GameObject[] objects, bool visible) {
			if (objects != null) {
				foreach (var o in objects) {
					if (o != null) {
						o.SetActive(visible);
					}
				}
			}
		}
		
		/// <summary>
        /// Текущий вариант
        /// </summary>
		private static int _variant = 1;

        /// <summary>
        /// Зарегистрированные
        /// </summary>
		private static readonly List<VariantChoise> Registered = new List<VariantChoise>();

		private static void Register(VariantChoise obj) {
            if (obj != null && !Registered.Contains(obj)) {
				Registered.Add(obj);
			}
		}

		private static void UnRegister(VariantChoise obj) {
			Registered.Remove(obj);
		}
    }
}
