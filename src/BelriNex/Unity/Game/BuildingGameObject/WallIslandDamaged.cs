using System.Collections;
using UnityEngine;

namespace BelriNex.Unity.Game.BuildingGameObject {
	/// <summary>
	/// Меняет материал островка стены на повреждённый
	/// </summary>
	public class WallIslandDamaged : MonoBehaviour {
		/// <summary>
		/// Рендерер, которому меняется материал
		/// </summary>
		public MeshRenderer ApplyTo;

		/// <summary>
		/// Новый материал
		/// </summary>
		public Material DamagedMaterial;

		/// <summary>
		/// Пауза в секундах перед сменой материала
		/// </summary>
		private const float PauseBeforeSetDamaged = 0.3f;

		private bool _damaged;

		/// <summary>
		/// Запускает разрушение
		/// </summary>
		/// <param name="skipPause">skip pause before show destroyed walls</param>
		public void SetAsDamaged(bool skipPause) {
			// Only the first call has an effect; later calls, even with skipPause, neither restart
			// nor shorten the pause.
			if (_damaged) {
				return;
			}
			_damaged = true;
			
			if (skipPause) {
				ChangeMaterialToDamaged();
			} else {
				// The coroutine stops if this GameObject is disabled or destroyed during the 0.3 s
				// pause, and the material is then not changed.
				StartCoroutine(SetDamagedWithPause());
			}
		}
		
		/// <summary>
		/// С паузой перед установкой материала
		/// </summary>
		/// <returns></returns>
		private IEnumerator SetDamagedWithPause() {
			yield return new WaitForSeconds(PauseBeforeSetDamaged);
			ChangeMaterialToDamaged();
		}
		
		/// <summary>
		/// Устанавливает материал
		/// </summary>
		private void ChangeMaterialToDamaged() {
			// sharedMaterial changes the renderer's shared reference without creating a
			// per-renderer material instance.
			ApplyTo.sharedMaterial = DamagedMaterial;
		}
	}
}
