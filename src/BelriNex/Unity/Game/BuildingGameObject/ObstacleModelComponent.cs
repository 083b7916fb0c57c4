using Common.Geometry;
using BelriNex.Model.Config;
using BelriNex.Model.User;
using BelriNex.Unity.Game.Components;
using UnityEngine;

namespace BelriNex.Unity.Game.BuildingGameObject {
	public class ObstacleModelComponent : ObjectComponentWithDeath, IComponentForCityObject {
		/// <summary>
		/// Препятствие в городе (или декорация)
		/// </summary>
		public readonly Obstacle Obstacle;

		/// <summary>
		/// Для боевого режима тоже загружаем модельки, но выключаем коллайдеры
		/// </summary>
		private readonly bool _forBattle;
		
		/// <summary>
		/// Контроллер соседей
		/// </summary>
		private readonly NeighborsController2 _neighborsController;

		/// <summary>
		/// Последний загруженный префаб
		/// </summary>
		private string _lastPrefabId;

		/// <summary>
		/// Настройка окружения модели
		/// </summary>
		private IBuildingEnvironment _buildingEnvironment;
		
		/// <summary>
		/// окружение инициализировано
		/// </summary>
		private bool _environmentInited;
		
		/// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="obstacle">препятствие</param>
		/// <param name="forBattle">для боя - убирает коллайдеры</param>
		/// <param name="neighborsController"></param>
		public ObstacleModelComponent(Obstacle obstacle, bool forBattle = false, NeighborsController2 neighborsController = null) : this((ICityObject)obstacle, obstacle.Description, forBattle, neighborsController) {
			Obstacle = obstacle;
		}

		/// <summary>
		/// Without a neighbours controller nothing will call UpdateModel later, so the model is
		/// built right away.
		/// </summary>
		public ObstacleModelComponent(ICityObject cityObject, ObstacleDescription description, bool forBattle, NeighborsController2 neighborsController) : base("[Obstacle " + cityObject + "]") {
			_forBattle = forBattle;
			_neighborsController = neighborsController;
			Description = description;
			CityObject = cityObject;
			if (neighborsController == null) {
				UpdateModel();
			}
		}

		/// <summary>
		/// Описание препятствия
		/// </summary>
		public ObstacleDescription Description { get; private set; }

		/// <summary>
		/// город-обьект
		/// </summary>
		public ICityObject CityObject { get; set; }

		/// <summary>
		/// Надгробие?
		/// </summary>
		public bool IsGrave {
			get {
				return Description.Id == 1;
			}
		}

		public FRect Rect {
			get {
				return CityObject.Rect();
			}
		}

		/// <summary>
		/// Обновить модель - положение и сам префаб
		/// </summary>
		public void UpdateModel() {
			if (CityObject == null || Root == null) {
				return;
			}
			var prefabId = Share.PrefabLinks.Buildings.GetObstaclePrefabId(Description);
			// The prefab is reloaded only when its id changes; otherwise just the position and
			// environment are refreshed.
			if (_lastPrefabId == null || _lastPrefabId != prefabId) {
				_lastPrefabId = prefabId;
				Share.PrefabLinks.Buildings.LoadObstaclePrefab(Description, OnObstaclePrefabLoaded);
			} else {
				UpdatePosition();
				UpdateEnvironment();
			}
		}

		/// <summary>
		/// загружен префаб препятствия
		/// </summary>
		/// <param name="prefabName">имя префаба</param>
		/// <param name="prefab">префаб</param>
		private void OnObstaclePrefabLoaded(string prefabName, Object prefab) {
			if (prefab == null || CityObject == null || Root == null) {
				// Resetting the id lets the next UpdateModel try the load again instead of
				// assuming it succeeded.
				_lastPrefabId = null;
				return;
			}
			Source = prefab as GameObject;
			UpdatePosition();
			UpdateEnvironment();
		}

		/// <summary>
		/// Переопределено чтобы можно было убрать коллайдер для боя
		/// </summary>
		/// <param name="model"></param>
		protected override void SetModel(GameObject model) {
			// Only the first Collider found in the children is turned off, by deactivating its
			// whole GameObject.
			if (_forBattle) { //в бою выключаем коллайдер
				var collider = model.GetComponentInChildren<Collider>();
				if (collider != null) {
					collider.gameObject.SetActive(false);
				}
			}
			// A new model may carry a different IBuildingEnvironment, so the lookup is forced to
			// run again.
			_environmentInited = false;
			base.SetModel(model);
		}
		
		/// <summary>
		/// Обновить окружение модели
		/// </summary>
		private void UpdateEnvironment() {
			if (!_environmentInited && Model != null) {
				_environmentInited = true;
				_buildingEnvironment = Model.GetComponent<IBuildingEnvironment>();
			}
			if (_buildingEnvironment != null) {
				_buildingEnvironment.UpdateEnvironment(CityObject, _neighborsController);
			}
		}

		/// <summary>
		/// Обновить позицию препятствия
		/// </summary>
		private void UpdatePosition() {
			var trans = Root.transform;
			trans.localPosition = View.Model2View(CityObject.Position);
		}
	}
}
