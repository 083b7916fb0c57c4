/*
 * Keeps the home scene's current selection, which is either existing city objects or one new
 * building or obstacle still being placed, and drives how it is moved, placed and acted on. Each
 * selected item is wrapped in SelectedOneObject, which holds its own working Position and
 * Rotation, so a drag can be tried and rolled back without touching the city object.
 * SelectedOneBuilding adapts that wrapper for model components that expect building data. The
 * Select methods first call SelectNone and then add wrappers through SelectedObjectsAdd. Moves run
 * through Move, UpdatePosition and CheckLocation, and only committed moves of real objects reach
 * the city through AplyPosition. Update must run every frame to tick the preview components, apply
 * deferred action refreshes and drop island moving components once their animation ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Geometry;
using Common.Nexus;
using BelriNex.Model;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using BelriNex.Unity.Game.Audio;
using BelriNex.Unity.Game.BuildingGameObject;
using BelriNex.Unity.Game.Common;
using BelriNex.Unity.Game.Components;
using BelriNex.Unity.Game.Components.Home;
using BelriNex.Unity.Game.Islands;
using BelriNex.Unity.Game.ObstacleQuests;
using Unity.GameEngine;
using Unity.Localization;
using Unity.Utils;
using UnityEngine;
using UnityEngine.Events;
using Container = Unity.Utils.Container<Unity.Utils.IComponent>;

namespace BelriNex.Unity.Game.Ui.Home
{
	public partial class SelectedBuilding
	{
		/// <summary>
		/// Копия имеющейся выбранной постройки, объединяющая все доступные данные или null
		/// </summary>
		private class SelectedOneBuilding : IBuildingWithMode, IMovingObject
		{
			/// <summary>
			/// Every property reads from this wrapper. Position and Rotation are therefore the
			/// working values of the selection, not the stored ones of the city object.
			/// </summary>
			private readonly SelectedOneObject _obj;

			internal SelectedOneBuilding(SelectedOneObject obj)
			{
				_obj = obj;
			}

			public FVector Position { get { return _obj.Position; } }
			public Rotation Rotation { get { return _obj.Rotation; } }
			public FSize Size { get { return _obj.Size; } }
			public BuildingDescription Description
			{
				// Null when the wrapped description belongs to an obstacle, since the cast then
				// fails.
				get { return _obj.Description as BuildingDescription; }
			}
			public int Level
			{
				get { return _obj.Level; }
			}
			public BuildingFill Fill
			{
				get { return _obj.Fill; }
			}
			public bool UnderConstruction
			{
				get { return _obj.UnderConstruction; }
			}

			public ICityObject OriginalObject
			{
				get { return _obj.OriginalObject; }
			}

			public override string ToString()
			{
				return _obj != null ? _obj.ToString() : "<null>";
			}

			public int Mode
			{
				// A new placement has no original object, so its mode reads as 0.
				get { return OriginalObject is IBuildingWithMode ? ((IBuildingWithMode)OriginalObject).Mode : 0; }
			}
		}

		/// <summary>
		/// Копия имеющейся выбранной постройки, объединяющая все доступные данные
		/// </summary>
		private class SelectedOneObject : IMovingObject
		{
			/// <summary>
			/// Set only for new placements. When set, it takes precedence over the original object
			/// in Description and Size.
			/// </summary>
			private readonly ICityObjectDescription _description;
			public readonly Container Container;
			/// <summary>
			/// Created on first use and cached, so every component bound through AsBuilding gets
			/// the same adapter instance.
			/// </summary>
			private SelectedOneBuilding _ibld;
			/// <summary>
			/// Stays null until a model component is found. RootModel retries the lookup on each
			/// access until then.
			/// </summary>
			private GameObject _rootModel;

			public SelectedOneObject(ICityObjectDescription description, ICityObject obj, Container container)
			{
				_description = description;
				OriginalObject = obj;
				Container = container;

				// For existing objects the working position and rotation start as copies of the
				// stored ones. A new placement keeps default values until the caller sets them.
				if (obj != null)
				{
					Position = obj.Position;
					Rotation = obj.Rotation;
				}
			}

			public SelectedOneObject(ICityObjectDescription description, Container container)
				: this(description, null, container)
			{ }

			public SelectedOneObject(ICityObject obj, Container container)
				: this(null, obj, container)
			{ }

			public FVector Position { get; set; }

			public ICityObject OriginalObject { get; private set; }

			/// <summary>
			/// размер объекта в единичных ячейках без учета поворота
			/// </summary>
			public FSize Size
			{
				// A new placement's size is taken at rotation R0, so this size ignores the working
				// Rotation.
				get { return _description == null ? OriginalObject.Size : CityObjectDescriptionUtils.Size(_description, Rotation.R0); }
			}

			public Rotation Rotation { get; set; }

			public int BuildingId
			{
				// The offsets keep the three kinds of object apart in UpdateArrow's change key.
				// Building index 5 gives 15, obstacle index 5 gives 1005, and a new placement with
				// description id 5 gives 2005.
				get
				{
					if (Building != null)
						return 10 + Building.Index;
					if (Obstacle != null)
						return 1000 + Obstacle.Index;
					if (_description != null)
						return 2000 + _description.DescriptionId;
					return 0;
				}
			}

			public Building Building
			{
				get { return OriginalObject as Building; }
			}

			public Obstacle Obstacle
			{
				get { return OriginalObject as Obstacle; }
			}

			internal SelectedOneBuilding AsBuilding
			{
				get { return _ibld ?? (_ibld = new SelectedOneBuilding(this)); }
			}

			public ICityObjectDescription Description
			{
				get
				{
					if (_description != null)
						return _description;
					if (Building != null)
						return Building.Description;
					if (Obstacle != null)
						return Obstacle.Description;
					return null;
				}
			}

			public int Level
			{
				// Obstacles and new placements report level 0.
				get { return Building != null ? Building.DisplayLevel() : 0; }
			}

			public BuildingFill Fill
			{
				get { return Building != null ? Building.Fill : BuildingFill.Empty; }
			}

			public bool UnderConstruction
			{
				get { return Building != null && Building.UnderConstruction; }
			}

			public GameObject RootModel
			{
				get
				{
					// Only a container that holds an I3DModelComponent yields a model.
					if (_rootModel == null && Container != null)
					{
						var m = Container.Get<I3DModelComponent>();
						if (m != null)
							_rootModel = m.Root;
					}
					return _rootModel;
				}
			}

			#region PredErrors

			public bool CanMove
			{
				// In the editor anything can move. Elsewhere only building descriptions can move,
				// and a clan bunker only when Level is above 0. Obstacles outside the editor, and
				// a new bunker (level 0), cannot move.
				get
				{
					if (Share.IsEditor)
						return true;
					var bdesc = Description as BuildingDescription;
					return bdesc != null && (bdesc.SpecialType != SpecialBuilding.ClanBunker || Level > 0);
				}
			}

			public void ResetPosition()
			{
				// A new placement has nothing to return to, so its position stays as it is.
				if (OriginalObject != null)
					Position = OriginalObject.Position;
			}

			#endregion PredErrors

			internal FRect Rect()
			{
				// Both branches centre the rectangle on the working Position, so it follows drags
				// that have not been applied yet.
				if (OriginalObject != null)
					return FRect.FromCenterAndSize(Position, OriginalObject.Size.Rotate(Rotation));
				return FRect.FromCenterAndSize(Position, _description.Size(Rotation));
			}

			public override string ToString()
			{
				// An existing object prints its own text, adding the working position only when it
				// differs from the stored one.
				return OriginalObject != null
					? OriginalObject + (OriginalObject.Position == Position ? string.Empty : " at new position " + Position)
					: (_description != null ? _description + " at " + Position : "<null>");
			}
		}


		#region Fields

		/// <summary>
		/// True when the selection wraps existing city objects, false while a new object is being
		/// placed. It decides whether positions are applied right away (AplyPosition) or later
		/// through ActionBuild.
		/// </summary>
		private bool _isRealBuilding;
		/// <summary>
		/// Set by any non-zero move. It picks the sound on commit and is passed to the build
		/// statistics.
		/// </summary>
		private bool _moved;

		/// <summary>
		/// Element 0 is First: it anchors the camera, the arrows, the drag corner and the rotation
		/// pivot.
		/// </summary>
		private readonly List<SelectedOneObject> _selectedObjects = new List<SelectedOneObject>();
		/// <summary>
		/// Containers whose IslandMovingComponent was disabled but may still be animating. Update
		/// removes the component and the entry once the animation ends.
		/// </summary>
		private readonly List<Container> _deleteMovingIslandWhenDoneAnimation = new List<Container>();

		private ICityObjectDescription _newBuildingDescription;

		/// <summary>
		/// Used only in the editor: a value above 0 is applied to a building right after it is
		/// built. Each new placement resets it to 0.
		/// </summary>
		public int BldLevel;

		/// <summary>
		/// The building selected before the current one, or the last wall or trap placed.
		/// FindGoodPlaceForNextWall uses it to continue a line in the same direction.
		/// </summary>
		private IBuilding _predBuilding;

		private readonly HomeScene _scene;
		private readonly SelectionLayer _actionButtons;
		private readonly ObstacleQuestsController _obstacleQuests;
		private readonly BuildingsGridContainer _buildingsGrid;

		private readonly BuildingActionUpdater _buildingDefaultActionUpdater;
		private readonly SelectedBuildingNameIcon _selectedBuildingNameIcon;
		private readonly HotkeysBuildingMover _hotkeysMover;

		private SelectedBuildingArrowAnimator _arrows;
		/// <summary>
		/// Combines visibility with the ids of the selected objects. A change tells the arrow
		/// animator that the selection is different.
		/// </summary>
		private int _lastArrowKey;

		/// <summary>
		/// Set by UpdatePosition when the working positions cannot be placed. SelectNone then puts
		/// every object back at its stored position.
		/// </summary>
		private bool _lastSelectionWrongPos;
		/// <summary>
		/// Used to play the moving sound at most once per 0.1 s of continuous movement.
		/// </summary>
		private float _lastMoveTime;

		/// <summary>
		/// Asks Update to refresh the action buttons on the next frame instead of doing it inside
		/// the selection call.
		/// </summary>
		private bool _needUpdateActions;
		/// <summary>
		/// Last position of First that passed the placement check. FVector.Zero means no such
		/// position, which MoveToCorrectPosition relies on.
		/// </summary>
		private FVector _movingCorrectPosition;

		/// <summary>
		/// Filled by the line selection and cleared by SelectNone and every UpdatePosition.
		/// </summary>
		private bool _nextSelectMultiLevel;

		#endregion Fields

		#region Ctor

		public SelectedBuilding(HomeScene scene, Transform iconsLayer,
			SelectionLayer actionButtons, ObstacleQuestsController obstacleQuests,
			BuildingsGridContainer buildingsGrid
			)
		{
			_scene = scene;
			_actionButtons = actionButtons;
			_obstacleQuests = obstacleQuests;
			_buildingsGrid = buildingsGrid;

			_buildingDefaultActionUpdater = new BuildingActionUpdater(actionButtons);
			_selectedBuildingNameIcon = new SelectedBuildingNameIcon(iconsLayer);
			// The hotkey mover asks HotkeyCanMove before moving and passes each step to
			// HotkeyMove.
			_hotkeysMover = new HotkeysBuildingMover(HotkeyCanMove, HotkeyMove);

			// Button texts are rebuilt when the language changes.
			Lang.Instance.LanguageChanged += OnLangChanged;
		}

		#endregion Ctor

		#region Public interface

		public ICityObjectDescription Description
		{
			get { return First != null ? First.Description : null; }
		}

		/// <summary>
		/// количество выбранных зданий
		/// </summary>
		public int SelectedCount
		{
			// Counts new placements and obstacles too. SelectedRealCount counts only wrapped
			// buildings.
			get { return _selectedObjects.Count; }
		}

		/// <summary>
		/// количество реально выбранных зданий
		/// </summary>
		public int SelectedRealCount
		{
			// Counts only wrappers around existing buildings. Obstacles and new placements are
			// left out.
			get { return _selectedObjects.Count(o => (o.Building != null)); }
		}

		public BuildingDescription BuildingDescription
		{
			get { return Description as BuildingDescription; }
		}

		/// <summary>
		/// выбрано здание, каторое ещё нужно поставить - первично или перемещено
		/// </summary>
		public bool SelectedNewBuilding
		{
			// Also true right after SelectNewBuilding, before anything has been built.
			get { return First != null && !_isRealBuilding; }
		}

		private Building FirstBuilding
		{
			get { return First != null ? First.Building : null; }
		}

		private IWorker FirstWorker
		{
			get
			{
				if (First != null)
				{
					if (First.Building != null)
						return First.Building.Worker();
					if (First.Obstacle != null)
						return First.Obstacle.Worker();
				}
				return null;
			}
		}

		public bool BorderGridVisible
		{
			get { return _buildingsGrid.Border.Visible; }
			set { _buildingsGrid.Border.Visible = value; }
		}

		/// <summary>
		/// Был мгновенно построен новый объект немедленным боом действием
		/// </summary>
		internal bool UsedImmediate { get; private set; }

		private SelectedOneObject First
		{
			// Null when nothing is selected, so every user of First checks it first or needs a
			// selection.
			get { return _selectedObjects.GetOrDefault(0); }
		}

		public ICityObject FirstSelected
		{
			get
			{
				var o = First;
				return o != null ? o.OriginalObject : null;
			}
		}
		public FVector? FirstSelectedObjectPosition
		{
			get
			{
				var o = First;
				return o == null ? (FVector?)null : o.Position;
			}
		}

		/// <summary>
		/// Holds the preview model components of a new placement. SelectNone destroys it.
		/// </summary>
		public Container NewBuildingContainer { get; private set; }

		private void OnLangChanged()
		{
			UpdateActions();
		}

		/// <summary>
		/// The order matters here. Positions are restored before the selection components are
		/// stripped, so the models rebind to the restored objects. A real building is then
		/// remembered for wall chaining, and a preview's container is destroyed. The flags are
		/// reset last.
		/// </summary>
		public void SelectNone()
		{
			// Если объект передвигался, но оказался в неправильной позиции, то ему
			// нужно вернуть старые координаты
			if (First != null)
			{
				if (_lastSelectionWrongPos)
				{
					foreach (var bldSel in _selectedObjects)
						bldSel.ResetPosition();
					SelectedBuildingChanged();
				}

				for (var i = 0; i < _selectedObjects.Count; i++)
					RemoveSelectionFromContainer(_selectedObjects[i]);
				
				if (_isRealBuilding)
					_predBuilding = FirstBuilding;
				else
					First.Container.DestroyAll();

				_selectedObjects.Clear();
			}

			_newBuildingDescription = null;
			_isRealBuilding = false;
			_nextSelectMultiLevel = false;
			_lastSelectionWrongPos = false;
			_moved = false;

			// Zero here marks that no good position is known yet.
			_movingCorrectPosition = FVector.Zero;

			if (NewBuildingContainer != null)
			{
				NewBuildingContainer.DestroyAll();
				NewBuildingContainer = null;
			}

			_buildingsGrid.BorderHome.Selected = BorderUnderHomeBuildings.SelectMode.None;

			_needUpdateActions = true;
		}

		public void SelectBuilding(ICityObject obj)
		{
			// The cancel sound plays only when a selection is actually being dropped.
			if (obj == null && SelectedCount > 0)
				AudioSounds.BuildingSelectionCanceled.Play();

			SelectNone();

			if (obj != null)
			{
				// An object without a scene container is not selected, which leaves the selection
				// empty after SelectNone.
				var cont = _scene.GetContainer(obj);
				if (cont != null)
				{
					var bld = obj as Building;
					if (bld != null)
					{
						_scene.TutorialArrow(bld);

						// Tutorial statistics fire only on the taps the tutorial is waiting for.
						if (QuestsUtils.InTutorial())
						{
							if (QuestsUtils.TutorialNeedProduce() && bld.Description.SpecialType == SpecialBuilding.Factory)
							{
								Share.Statistic.SendEvent("1st_make_tap", true);
							}

							if (QuestsUtils.TutorialNeedUpgradeHighlight(bld))
							{
								Share.Statistic.SendEvent("1st_town_hall_tap", true);
							}
						}
					}
					// Must be set before SelectedObjectsAdd, because the sound it plays depends on
					// SelectedNewBuilding.
					_isRealBuilding = true;
					SelectedOneObject o = new SelectedOneObject(obj, cont);

					_selectedObjects.Clear();
					SelectedObjectsAdd(o);

					_buildingsGrid.BorderHome.Selected = BorderUnderHomeBuildings.SelectMode.Building;
				}
			}

			_needUpdateActions = true;
		}

		public void SelectNewBuilding(ICityObjectDescription description, float cameraSpeed = 1f)
		{
			// Если есть выбранное здание, то новое здание будет на rgj рсчтоянии.
			Building selectedBld = _selectedObjects.Count > 0 && _isRealBuilding ? FirstBuilding : null;
			FVector? position = null;

			var buildingDesc = description as BuildingDescription;
			if (buildingDesc != null && buildingDesc.IsWall)
			{
				// Если пользователь постоянно возводит какую-то стену, то очередная стена
				// должна лежать на том же месте, что и старая, чтобы можно было сразу
				// создавать линии из стен, которые отличаются от домов тем, что стены на одной линии
				position = FindGoodPlaceForNextWall(description, selectedBld);
			}

			// If the wall search finds nothing, a general search near the camera or HQ runs. If
			// that also fails, nothing is selected and the current selection stays.
			if (position == null)
			{
				position = BuildingPlacementUtils.FindPlaceForNewBuilding(Share.City.Buildings, description,
						CameraOrHqPosition(), selectedBld);
			}

			if (position != null)
			{
				SelectNewBuilding(description, (FVector)position, Rotation.R0, cameraSpeed);
			}
		}

		/// <summary>
		/// Builds a preview: a building model, an island model for building descriptions or an
		/// obstacle model for obstacle descriptions. All are parented to the scene root and bound
		/// to the wrapper's SelectedOneBuilding adapter, so the models follow the working position.
		/// </summary>
		public void SelectNewBuilding(ICityObjectDescription description, FVector position, Rotation rotation, float cameraSpeed = 1f)
		{
			// Clears the previous selection and destroys any older preview container before a new
			// one is made.
			SelectNone();

			_isRealBuilding = false;
			_newBuildingDescription = description;
			_moved = false;
			BldLevel = 0;
			NewBuildingContainer = new Container(2);
			SelectedOneObject o = new SelectedOneObject(description, NewBuildingContainer);
			o.Position = position;
			o.Rotation = rotation;

			var componentModel = NewBuildingContainer.Add(new BuildingModelComponent(o.AsBuilding,
				false, _buildingsGrid.NeighborsController, 0));
			componentModel.Root.transform.SetParent(_scene.Root.transform);

			if (description is BuildingDescription)
			{
				var iComp = NewBuildingContainer.CheckedAdd(IslandModelComponent.Create(o.AsBuilding,
					_buildingsGrid.NeighborsController));
				if (iComp != null)
					iComp.Root.transform.SetParent(_scene.Root.transform);
			}
			if (description is ObstacleDescription)
			{
				var componentModel2 = NewBuildingContainer.Add(
					new ObstacleModelComponent(o.AsBuilding, (ObstacleDescription)description,
						false, null));
				componentModel2.Root.transform.SetParent(_scene.Root.transform);
			}

			_selectedObjects.Clear();
			SelectedObjectsAdd(o);

			// Runs the placement check, which marks the preview New or Bad and may shift it by one
			// cell to a free neighbour. SelectedObjectsAdd must run first, because UpdatePosition
			// works only on _selectedObjects.
			UpdatePosition(true);

			_buildingsGrid.BorderHome.Selected = BorderUnderHomeBuildings.SelectMode.Building;
			// Keeps the border in moving mode while the preview is being placed.
			_buildingsGrid.BorderHome.MovingOn = true;

			_needUpdateActions = true;

			CenterCameraToSelected(cameraSpeed);
		}

		public void SelectObstacle(Obstacle obstacle, bool deselectIfThisYetSelected)
		{
			// Selecting the obstacle that is already the only selection either toggles it off or
			// just refreshes the flags, depending on deselectIfThisYetSelected.
			if (SelectedCount == 1 && First.Obstacle != null && First.Obstacle == obstacle)
			{
				if (deselectIfThisYetSelected)
				{
					SelectNone();
					return;
				}
			}
			else
			{
				SelectNone();
				if (obstacle == null)
					return;

				_isRealBuilding = true;

				SelectedOneObject o = new SelectedOneObject(obstacle, _scene.GetObstacleContainer(obstacle));

				_selectedObjects.Clear();
				SelectedObjectsAdd(o);
				// Obstacle quests are offered only outside the tutorial and the editor.
				if (!QuestsUtils.InTutorial() && !Share.IsEditor)
				{
					_obstacleQuests.SelectObstacle(obstacle);
				}

				// Flying obstacles get no border highlight.
				_buildingsGrid.BorderHome.Selected = !obstacle.IsFlyingObstacle()
					 ? BorderUnderHomeBuildings.SelectMode.Obstacle
					 : BorderUnderHomeBuildings.SelectMode.None;
			}

			if (Share.IsEditor)
			{
				// In the editor obstacles can be dragged, so moving mode is turned on.
				_buildingsGrid.BorderHome.MovingOn = true;
			}

			_needUpdateActions = true;
		}

		public bool BuildingSelected(Building building)
		{
			// Compares references across the whole selection. A null argument matches any wrapper
			// that holds no building, such as an obstacle or a new placement.
			for (int i = 0; i < _selectedObjects.Count; i++)
			{
				if (_selectedObjects[i].Building == building)
					return true;
			}
			return false;
		}

		public bool ObstacleSelected(Obstacle obstacle)
		{
			// Looks only at First, unlike BuildingSelected.
			return obstacle != null && First != null && First.Obstacle == obstacle;
		}

		public IEnumerable<IMovingObject> AllSelectedObjects
		{
			get
			{
				if (_selectedObjects != null)
				{
					foreach (var obj in _selectedObjects)
					{
						// A new building placement is exposed through its adapter, so consumers
						// see building data for it. Everything else is exposed as the wrapper
						// itself.
						if (obj.OriginalObject == null && obj.Description is BuildingDescription)
							yield return obj.AsBuilding;
						else
							yield return obj;
					}
				}
			}
		}

		/// <summary>
		/// Casts a camera ray against every collider of each selected building's model and returns
		/// the first one hit. Obstacles and new placements are never hit.
		/// </summary>
		public Collider ScreenToSelectedBuildingCollider(Vector2 screenPos)
		{
			if (_selectedObjects.Count > 0)
			{
				var ray = Share.Graphics.Camera3D.CameraRaw.ScreenPointToRay(screenPos);

				foreach (var obj in _selectedObjects)
				{
					if (obj.Building != null)
					{
						var model = obj.RootModel;
						if (model != null)
						{
							foreach (var c in model.GetComponentsInChildren<Collider>())
							{
								RaycastHit hit;
								if (c.Raycast(ray, out hit, float.MaxValue))
									return c;
							}
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Tries positions around First on a 20 by 20 spiral, with offsets from −10 to +9 on each
		/// axis. For example, spiral point (3,15) tests the offset (−7,+5). The search is capped at
		/// 400 checks, and the city's random free-place search is the fallback. Returns true
		/// whenever something is selected, even if no place was found.
		/// </summary>
		public bool MoveToFreePlace()
		{
			if (First == null)
				return false;

			FVector? free = null;
			FVector cur = First.Position;
			var desc = Description;

			// сначала загляним во все клетки поля 20х20 в центре вокруг игрока
			int countTest = 20 * 20;
			foreach (var p in Vector.IterateSpiral(10, 10, 20, 20))
			{
				FVector pos = cur + new FVector(p.X - 10, p.Y - 10);
				// A null exclusion list is passed here, so the check does not skip the selected
				// objects.
				if (Share.City.CheckLocation(desc, pos, First.Rotation, null, BaseBuildBorder()) == ChangeCityReply.Success)
				{
					free = pos;
					break;
				}
				if (--countTest <= 0)
					break;
			}

			if (!free.HasValue)
			{
				free = Share.User.City.FindRandomFreePlace(desc, First.Rotation, true);
			}
			if (free.HasValue)
			{
				var delta = free.Value - cur;
				// Move returns whether the new place is valid, so UpdateMoving gets true when it
				// is not, as in HotkeyMove.
				bool isFree = !Move(delta, false);
				_buildingsGrid.BorderHome.MovingOn = true;
				_buildingsGrid.BorderHome.UpdateMoving(isFree);

				CenterCameraToSelected(1f);
			}
			return true;
		}

		/// <summary>
		/// Needs a non-empty selection, because First is read without a check.
		/// </summary>
		public void CenterCameraToSelected(float speed = 1f)
		{
			if (QuestsUtils.CenterCameraRespectingNpc())
			{
				Share.Graphics.Camera3D.MoveToEx(First.Position, 0.55f, speed);
			}
			else
			{
				Share.Graphics.Camera3D.MoveTo(First.Position, speed);
			}
		}

		#region New movement interface

		public void SelectedBuildingChanged()
		{
			_needUpdateActions = true;
		}

		public IInputState CreateMovingInputState()
		{
			// The drag works with the left-bottom corner of First's rectangle. MoveTo gets each
			// new corner, and a tap goes to ClickOnSelectedBuilding. Returns null when the
			// selection cannot move.
			return First != null && First.CanMove
				 ? SingleFingerInputUtils.WrapSingleFinger(new MoveBuildingState(First.Rect().LeftBottomCorner, MoveTo, ClickOnSelectedBuilding,
					 Share.Graphics.Camera3D.CameraRaw, Share.City.Config.Building.CitySize))
				 : null;
		}

		public ICityObject GetSelectedObjectNearPosition(FVector pos)
		{
			foreach (var obj in _selectedObjects)
			{
				if (obj.OriginalObject != null)
				{
					var rect = obj.Rect();
					// The rectangle is grown by one cell, so a touch just outside an existing
					// object still picks it. New placements are skipped.
					if (rect.Expand(1).Contains(pos))
					{
						return obj.OriginalObject;
					}
				}
			}
			return null;
		}

		public void OnSceneDeactivated()
		{
			// Only a selection in moving mode, meaning mid-drag or being placed, is dropped. A
			// plain selection survives deactivation.
			if (_buildingsGrid.BorderHome.MovingOn)
			{
				SelectNone();
			}
			_hotkeysMover.RemoveListeners();
		}

		#endregion New movement interface

		public IInputState CreateMovingNewBuildingInputState(FVector position)
		{
			if (First != null && First.CanMove)
			{
				var rect = First.Rect();
				// A drag on a new placement starts only inside its rectangle. Any other touch pans
				// the camera. Tap handling is turned off here.
				if (rect.Contains(position))
				{
					return SingleFingerInputUtils.WrapSingleFinger(new MoveBuildingState(First.Rect().LeftBottomCorner, MoveTo, null,
						Share.Graphics.Camera3D.CameraRaw, Share.City.Config.Building.CitySize));
				}
			}
			return Share.Graphics.MakeCameraMover(null, QuestsUtils.InTutorial());
		}

		public bool CollectIfCan(Building building)
		{
			MineBuilding mine = building as MineBuilding;
			// Collects only when the mine can be collected and a first service call with false
			// returns Success. Then every mine of the same resource is collected.
			if ((mine != null) && mine.CanBeCollected
				 && Share.CityService.Collect(building.Index, false) == ChangeCityReply.Success)
			{
				ActionCollect(mine);
				return true;
			}
			return false;
		}

		public void ActionCollect(MineBuilding mine)
		{
			// Collection always covers all mines that produce this mine's resource.
			DoCollectFromAllMine(mine.MineLevel.ProductionResource);
		}

		public void PerformAction(BuildingActionType action)
		{
			switch (action)
			{
				case BuildingActionType.Cancel:
					ActionCancel();
					break;
				case BuildingActionType.Build:
					ActionBuild();
					break;
				case BuildingActionType.Info:
					ActionInfo();
					break;
				case BuildingActionType.SelectLine:
					ActionSelectLine();
					break;
				case BuildingActionType.XBowMode:
					ActionXBowMode();
					break;
				case BuildingActionType.Rotate:
				case BuildingActionType.RotateLine:
					ActionRotate();
					break;
				case BuildingActionType.Immediate:
					ActionImmediate();
					break;
				case BuildingActionType.Upgrade:
					ActionUpgrade();
					break;
				case BuildingActionType.Downgrade:
					ActionDowngrade();
					break;
				case BuildingActionType.Collect:
					ActionCollect();
					break;
				case BuildingActionType.Produce:
					ActionProduce();
					break;
				case BuildingActionType.Research:
					ActionResearch();
					break;
				case BuildingActionType.RemoveObstacle:
				case BuildingActionType.RemoveFlyingObstacle:
					ActionRemoveObstacle();
					break;
				case BuildingActionType.GotoPve:
					ActionGotoPve();
					break;
				// Boost variants refresh the buttons right away instead of waiting for a deferred
				// update.
				case BuildingActionType.Boost:
					ActionBoost();
					UpdateActions();
					break;
				case BuildingActionType.BoostAll:
					ActionBoostAll();
					UpdateActions();
					break;
				case BuildingActionType.Reload:
					ActionReload();
					break;
				case BuildingActionType.ReloadAll:
					ActionReloadAll();
					break;
				case BuildingActionType.MyClan:
					ActionMyClan();
					break;
				case BuildingActionType.RequestTroops:
					ActionRequestTroops();
					break;
				case BuildingActionType.Talk:
					ActionInfo();
					break;
				default:
					// An action value with no case here throws.
					throw new ArgumentOutOfRangeException("action", action, null);
			}
		}

		public void Update()
		{
			if (NewBuildingContainer != null)
			{
				// Preview components of a new placement need a per-frame update, because they are
				// not in any scene container.
				NewBuildingContainer.GetAllOf(_tmpUpdatable);
				for (var i = 0; i < _tmpUpdatable.Count; i++)
					_tmpUpdatable[i].Update();
			}

			// чтобы обновлялись кнопки, когда, например, в gold увеличивается количество камней
			if (_needUpdateActions)
			{
				UpdateActions();
			}

			_selectedBuildingNameIcon.Update();
			
			// Walks the list backwards, so RemoveAt does not shift entries that have not been
			// visited yet.
			int restDeleteMovingIslands = _deleteMovingIslandWhenDoneAnimation.Count;
			if (restDeleteMovingIslands > 0)
			{
				while (restDeleteMovingIslands-- > 0)
				{
					var cont = _deleteMovingIslandWhenDoneAnimation[restDeleteMovingIslands];
					// Перемещение в новый кластер заканчивается с анимацией, 
					var moving = cont.Get<IslandMovingComponent>();
					// The component is removed only after its animation ends. A still-animating
					// entry stays for the next frame.
					if (moving != null && !moving.Animating)
					{
						cont.Remove(moving, true);
						moving = null;
					}
					if (moving == null)
					{
						_deleteMovingIslandWhenDoneAnimation.RemoveAt(restDeleteMovingIslands);
					}
				}
			}
		}

		#endregion Public interface

		#region Private Members

		/// <summary>
		/// Lazy list of the real objects behind the selection. CheckLocation uses it as an
		/// exclusion list, so the selection does not collide with itself at its old positions.
		/// </summary>
		private IEnumerable<ICityObject> SelectedObjects()
		{
			foreach (SelectedOneObject item in _selectedObjects)
			{
				ICityObject o = item.OriginalObject;
				if (o != null)
					yield return o;
			}
		}

		private void SelectedObjectsAdd(SelectedOneObject o)
		{
			// The first object's starting position becomes the fallback good position for
			// MoveToCorrectPosition.
			if (_selectedObjects.Count == 0)
				_movingCorrectPosition = o.Position;

			_selectedObjects.Add(o);
			AddSelectionComponentToContainer(o);
		}

		private void ClickOnSelectedBuilding()
		{
			// Tapping a selected mine that can be collected collects instead of deselecting.
			if (First != null && First.Building != null && CollectIfCan(First.Building))
				return;
			_scene.SelectNone();
		}

		private FVector CameraOrHqPosition()
		{
			FVector pos = FVector.Zero;

			// В обучении позиция камеры относительно города имеет случайный характер
			if (QuestsUtils.InTutorial())
			{
				// Uses the HQ while in the tutorial.
				pos = Share.City.Buildings.Hq().Position;
			}
			else
			{
				if (Share.Graphics.Camera3D != null)
				{
					// Projects the screen centre onto the ground and rounds it to a model cell.
					Vector3 result = Share.Graphics.Camera3D.CameraRaw.ProjectCenterToPlane();

					if (result != Vector3.zero)
						pos = View.View2Model(result).Round();
				}
			}

			// A zero position, which also marks a failed projection, or a spot outside the map
			// falls back to the HQ position.
			if (pos == FVector.Zero || Share.ConfigCity.Building.OutOfMap(FRect.FromCenterAndSize(pos, new FSize(1, 1))))
				pos = Share.City.Buildings.Hq().Position;
			return pos;
		}

		private bool Move(FVector delta, bool moveOnlyIfPosible, bool commit = true)
		{
			// For a real selection the delta is clamped until no selected rectangle sticks out of
			// the map. Each correction shrinks the delta, and the scan starts over for all
			// objects. For example, if a requested (5,0) overshoots by (2,0), it becomes (3,0) and
			// everything is rechecked.
			if (_isRealBuilding)
			{
				bool again = true;
				while (again)
				{
					again = false;
					for (int i = 0; i < _selectedObjects.Count; i++)
					{
						var o = _selectedObjects[i];
						var cfg = Share.ConfigCity;
						var corr = cfg.Building.OutOfMapValue(
							FRect.FromCenterAndSize(o.Position + delta, o.Description.Size(o.Rotation)), BaseBuildBorder());
						if (corr != FVector.Zero)
						{
							delta -= corr;
							again = true;
							break;
						}
					}
				}
			}
			else
			{
				FVector corr = Share.ConfigCity.Building.OutOfMapValue(
					FRect.FromCenterAndSize(First.Position + delta, Description.Size(First.Rotation)), BaseBuildBorder());
				delta -= corr;
			}

			// With moveOnlyIfPosible, any failing target returns false before anything moves.
			if (moveOnlyIfPosible)
			{
				if (_isRealBuilding)
				{
					for (int i = 0; i < _selectedObjects.Count; i++)
					{
						var o = _selectedObjects[i];
						if (Share.City.CheckLocation(o.Description, o.Position + delta, o.Rotation, SelectedObjects(), BaseBuildBorder()) !=
							 ChangeCityReply.Success)
						{
							return false;
						}
					}
				}
				else
				{
					if (Share.City.CheckLocation(Description, First.Position + delta, First.Rotation, null,
						BaseBuildBorder()) != ChangeCityReply.Success)
					{
						return false;
					}
				}
			}

			bool relative = delta != FVector.Zero;
			_moved |= relative;

			foreach (var bldsel in _selectedObjects)
				bldsel.Position += delta;

			// The sound plays only if the previous Move call was more than 0.1 s ago, so a
			// continuous drag plays it once.
			if (relative && Time.time - _lastMoveTime > 0.1f)
				AudioSounds.BuildingMoving.Play();

			if (relative)
			{
				// Move statistics are sent only for committed moves of real buildings, and only
				// while HQ level is 2.
				if (commit && _isRealBuilding && FirstBuilding != null && Share.Client != null && Share.User.HqLevel == 2)
					StatisticUtils.Moved(FirstBuilding.Description, FirstBuilding.Index);
			}

			_lastMoveTime = Time.time;

			// Returns whether the selection can be placed where it now is.
			return UpdatePosition(commit);
		}

		private void UpdateArrow()
		{
			if (_arrows == null)
			{
				_arrows = CreateArrows();
			}

			bool visible = false;
			Vector3 center = Vector3.zero, leftBottomCorner = Vector3.zero, rightTopCorner = Vector3.zero;
			// !CanMove => selection buildings mode | CanMove => move mode
			if (First != null && First.CanMove)
			{
				visible = true;

				// Grows First's rectangle to cover every selected rectangle, so the arrows frame
				// the whole selection.
				FRect rect = First.Rect();
				for (int i = 0; i < _selectedObjects.Count; i++)
				{
					var r = _selectedObjects[i].Rect();
					if (r.X1 < rect.X1) rect.X1 = r.X1;
					if (r.X2 > rect.X2) rect.X2 = r.X2;
					if (r.Y1 < rect.Y1) rect.Y1 = r.Y1;
					if (r.Y2 > rect.Y2) rect.Y2 = r.Y2;
				}

				center = View.Model2View(First.Position);
				leftBottomCorner = View.Model2View(rect.X1, rect.Y1);
				rightTopCorner = View.Model2View(rect.X2, rect.Y2);
			}
			_arrows.Disabled = !visible;

			// For example, visible is true (hash 1) and the ids are 15 and 16: 1 ^ 15 ^ 16 = 30.
			// Any change of visibility or of the ids changes the key and restarts the arrow
			// animation.
			int key = visible.GetHashCode();
			foreach (var p in _selectedObjects)
				key ^= p.BuildingId;

			_arrows.UpdatePosition(center, leftBottomCorner, rightTopCorner, _lastArrowKey != key);
			_lastArrowKey = key;
		}

		private SelectedBuildingArrowAnimator CreateArrows()
		{
			var go = UnityEngine.Object.Instantiate(Share.PrefabLinks.Buildings.ArrowPrefab);
			go.transform.SetParent(_scene.Root.transform, false);
			// The arrows sit 0.3 units above the scene root plane.
			go.transform.localPosition = new Vector3(0, 0.3f, 0);
			return go.GetComponent<SelectedBuildingArrowAnimator>();
		}

		private bool HotkeyCanMove()
		{
			return First != null && First.CanMove;
		}

		private void HotkeyMove(int dx, int dy)
		{
			if (First == null || !First.CanMove || _scene == null || !_scene.Active)
				return;
			// A hotkey step is committed right away. The border stays in moving mode only while
			// the result cannot be placed.
			bool locationIsCorrect = Move(new FVector(dx, dy), false);
			_buildingsGrid.BorderHome.MovingOn = !locationIsCorrect;
			if (!locationIsCorrect)
				_buildingsGrid.BorderHome.UpdateMoving(true);
		}

		/// <summary>
		/// Получить здания с низшим уровнем из выбранных, а также суммарную стоимость для их улучшения
		/// </summary>
		private bool MakeUpgradeList(List<Building> list, out Cost cost)
		{
			cost.Value = 0;
			cost.Resource = ResourceId.Gold;
			Cost buildingCost = new Cost();
			int count = 0;

			if (list != null)
				list.Clear();

			if (!_isRealBuilding)
				return false;

			int lowLevel = 0;
			for (int i = 0; i < _selectedObjects.Count; i++)
			{
				Building bld = _selectedObjects[i].Building;
				if (bld.UnderConstruction)
					return false;

				if (!bld.UpgradeAvailable)
					continue;

				// lowLevel 0 means no building has been taken yet. A lower level restarts the list
				// and the count.
				if (lowLevel == 0 || lowLevel > bld.Level)
				{
					if (list != null)
						list.Clear();
					count = 0;
					lowLevel = bld.Level;
					buildingCost = Share.User.City.Buildings.Cost(bld.Description, bld.Level + 1, false);
				}

				if (lowLevel == bld.Level)
				{
					if (list != null)
						list.Add(bld);
					count++;
				}
			}

			cost = buildingCost * count;
			return count > 0;
		}

		/// <summary>
		/// Можно ли понизить уровень всех выбранных зданий
		/// </summary>
		private bool CanDowngradeAllSelectedBuildings()
		{
			// True only when every selected building has the same level and none is under
			// construction.
			if (_selectedObjects.Count == 0 || !_isRealBuilding)
				return false;

			int level = 0;
			foreach (SelectedOneObject bldObj in _selectedObjects)
			{
				Building bld = bldObj.Building;
				if (bld.UnderConstruction)
					return false;

				if (level == 0)
				{
					level = bld.Level;
				}
				else if (level != bld.Level)
				{
					return false;
				}
			}

			return true;
		}

		private int BaseBuildBorder()
		{
			// The margin passed to every placement check: 12 during the tutorial tower step, 2
			// otherwise.
			return (QuestsUtils.InTutorial() && QuestsUtils.IsTutorialBuildTower()) ? 12 : 2;
		}

		private bool UpdatePosition(bool commit)
		{
			var reply = CheckLocation();
			// On commit, a failed check may be rescued by MoveToCorrectPosition. After that shift
			// the reply counts as Success.
			if (commit && reply != ChangeCityReply.Success && MoveToCorrectPosition())
				reply = ChangeCityReply.Success;

			if (reply == ChangeCityReply.Success && _selectedObjects.Count > 0)
				_movingCorrectPosition = _selectedObjects[0].Position;

			// Only a committed, successful move of real objects is written to the city. New
			// placements wait for ActionBuild.
			if (_isRealBuilding && commit)
			{
				if (reply == ChangeCityReply.Success)
				{
					AplyPosition();
				}
			}

			// Unmodified counts as placeable, so dropping objects where they already were is
			// accepted.
			bool canPlace = reply == ChangeCityReply.Success || reply == ChangeCityReply.Unmodified;
			// Здание может передвигаться куда угодно, чтобы пользователь мог двигать
			// здания в более удобном для него порядке. Но при этом нужно находить
			// ближайшую свободную позицию
			_lastSelectionWrongPos = !canPlace;

			SelectionState selState = canPlace
				 ? (_isRealBuilding ? SelectionState.Ok : SelectionState.New)
				 : SelectionState.Bad;
			foreach (var bldsel in _selectedObjects)
			{
				UpdateSelectionComponent(bldsel.Container, selState);
				// The island moving component stays on during a drag (commit false). It is turned
				// off only after a committed placeable result.
				UpdateMovingIsland(bldsel, !commit ? false : canPlace);
			}

			if (commit)
			{
				if (canPlace)
				{
					if (_moved)
						AudioSounds.BuildingMoveDone.Play();
					else
						AudioSounds.BuildingSelectionCanceled.Play();
				}
			}

			_nextSelectMultiLevel = false;

			UpdateActions();

			return canPlace;
		}

		/// <summary>
		/// First tries to jump back to the last good position when that position is not the stored
		/// one and the SMagnitude of the offset is at most 2. Otherwise, for a single object, it
		/// tries the eight neighbouring cells in GetMoveDirections order. Returns false when
		/// neither applies. Positions change only when it returns true.
		/// </summary>
		private bool MoveToCorrectPosition()
		{
			if (_selectedObjects.Count == 0)
				return false;

			// если последняя корректная позиция рядом - возвращаемся в неё
			FVector delta = FVector.Zero;
			if (!_movingCorrectPosition.IsZero() &&
				 _selectedObjects[0].OriginalObject != null &&
				 _movingCorrectPosition != _selectedObjects[0].OriginalObject.Position)
			{
				FVector tmpD = _movingCorrectPosition - _selectedObjects[0].Position;
				if (tmpD.SMagnitude <= 2)
					delta = tmpD;
			}

			// если выбран один объект - пробуем сдвинуть его на клетку в наиболее подходящем направлении
			if (delta.IsZero() && _selectedObjects.Count == 1)
			{
				// The direction is the offset from the last good position, so neighbouring cells
				// that continue the move are tried first.
				var moveDirections = GetMoveDirections(_selectedObjects[0].Position - _movingCorrectPosition);
				foreach (var dir in moveDirections)
				{
					if (CheckLocation(dir) == ChangeCityReply.Success)
					{
						delta = dir;
						break;
					}
				}
			}

			if (delta.IsZero())
				return false;

			for (int i = 0; i < _selectedObjects.Count; i++)
				_selectedObjects[i].Position += delta;

			return true;
		}

		/// <summary>
		/// Builds the eight neighbouring offsets and sorts them by SDistanceTo256 from the
		/// normalized direction. Diagonal offsets, where x*y is non-zero, get an added penalty of
		/// 65537, which moves them back in the order.
		/// </summary>
		private static FVector[] GetMoveDirections(FVector dir)
		{
			dir = dir.Norm((FInt)1);

			var dirs = new FVector[8];
			int count = 0;
			for (int y = -1; y <= 1; y++)
			{
				for (int x = -1; x <= 1; x++)
				{
					if (x == 0 && y == 0)
						continue;
					dirs[count++] = new FVector(x, y);
				}
			}

			// Отсортировать направления, от более подходящего к менее подходящему
			Array.Sort(dirs, (a, b) =>
			{
				int sa = a.SDistanceTo256(dir) + Math.Abs(a.XInt * a.YInt) * 65537;
				int sb = b.SDistanceTo256(dir) + Math.Abs(b.XInt * b.YInt) * 65537;
				return sa - sb;
			});

			return dirs;
		}

		/// <summary>
		/// ORs each object's reply into Success, so a failure flag from any object shows up in the
		/// result. Real selections exclude their own objects, so they do not collide with their old
		/// positions.
		/// </summary>
		private ChangeCityReply CheckLocation()
		{
			var reply = ChangeCityReply.Success;
			for (int i = 0; i < _selectedObjects.Count; i++)
			{
				var o = _selectedObjects[i];
				reply |= Share.City.CheckLocation(
					o.Description, o.Position, o.Rotation, _isRealBuilding ? SelectedObjects() : null, BaseBuildBorder());
			}
			return reply;
		}

		/// <summary>
		/// Shifts every object by delta, runs the check and shifts them back, so positions are
		/// unchanged on return.
		/// </summary>
		private ChangeCityReply CheckLocation(FVector delta)
		{
			for (int i = 0; i < _selectedObjects.Count; i++)
				_selectedObjects[i].Position += delta;
			ChangeCityReply hasLocation = CheckLocation();
			for (int i = 0; i < _selectedObjects.Count; i++)
				_selectedObjects[i].Position -= delta;
			return hasLocation;
		}

		/// <summary>
		/// Moving one object can free cells for another, so the pending objects are retried in
		/// passes until a pass moves none. Each try checks with false first. Success then applies
		/// the move, and Unmodified drops the object without a call. Objects that never succeed
		/// stay where they are in the city.
		/// </summary>
		private void AplyPosition()
		{
			var moving = new List<SelectedOneObject>(_selectedObjects);
			bool again = true;
			while (again)
			{
				again = false;
				int i = moving.Count;
				while (i-- > 0)
				{
					var info = moving[i];
					Func<int, FVector, Rotation, bool, ChangeCityReply> bldFunc;
					int bldIndex;
					if (info.Building != null)
					{
						bldFunc = Share.CityService.Move;
						bldIndex = info.Building.Index;
					}
					else if (info.Obstacle != null)
					{
						// Obstacles can only be moved through the editor service.
						bldFunc = Share.Client.Editor.MoveObstacle;
						bldIndex = info.Obstacle.Index;
					}
					else
					{
						throw new InvalidCastException("unknown selected object");
					}
					ChangeCityReply reply = bldFunc(bldIndex, info.Position, info.Rotation, false);
					if (reply == ChangeCityReply.Success || reply == ChangeCityReply.Unmodified)
					{
						again = true;
						moving.RemoveAt(i);
						if (reply == ChangeCityReply.Success)
							bldFunc(bldIndex, info.Position, info.Rotation, true);
					}
				}
			}

			// The grid is rebuilt once, after all moves.
			_buildingsGrid.Grid.Recreate(false);
		}


		private static void UpdateSelectionComponent(Container container, SelectionState state)
		{
			if (container != null)
			{
				// Needs the SelectionComponent that AddSelectionComponentToContainer attached.
				container.Get<SelectionComponent>().State = state;
				foreach (var m in container.AllOf<IComponentForCityObject>())
					m.UpdateModel();
			}
		}

		private static void UpdateTowerWithMode(Container container)
		{
			if (container != null)
			{
				foreach (var m in container.AllOf<IComponentForCityObject>())
					m.UpdateModel();
				// After a mode change, the models are refreshed before the mode components pick up
				// the new mode.
				foreach (var m in container.AllOf<BuildingWithModeComponentBase>())
					m.UpdateMode();
			}
		}

		private void MoveTo(FVector newLeftBottomCornerPos, bool commit)
		{
			if (First == null)
				return;

			_buildingsGrid.BorderHome.MovingOn = true;

			// Drags report corners while positions are centres, so the delta is the corner
			// difference. For example, moving the corner from (4,6) to (6,6) gives (2,0).
			bool locationIsCorrect = Move(newLeftBottomCornerPos - First.Rect().LeftBottomCorner, false, commit: commit);

			// Moving mode ends only after a committed, placeable move of real objects. Wrong,
			// uncommitted or new-placement moves keep the border in moving mode.
			bool movingEnd = !locationIsCorrect || !commit || !_isRealBuilding;
			_buildingsGrid.BorderHome.MovingOn = movingEnd;
			if (movingEnd)
				_buildingsGrid.BorderHome.UpdateMoving(!locationIsCorrect);
		}

		private void AddSelectionComponentToContainer(SelectedOneObject sel)
		{
			if (sel == null || sel.Container == null)
				return;

			sel.Container.CheckedAdd(SelectionComponent.Create(sel.Container));
			sel.Container.CheckedAdd(DamageRadiusComponent.Create(sel.AsBuilding, _scene.Root.transform));

			if (sel.Building != null)
			{
				// Building components are rebound to the adapter, so models draw at the working
				// position during drags.
				foreach (var com in sel.Container.AllOf<IComponentForBuilding>())
					com.Building = sel.AsBuilding;
			}

			// если выбрано несколько объектов - то не проигрывать звуки
			if (SelectedRealCount <= 1)
			{
				if (sel.Obstacle != null && sel.Obstacle.Description.FixedPosition)
					AudioSounds.SelectObstacle.Play();
				else if (sel.Obstacle != null && !sel.Obstacle.Description.FixedPosition)
					AudioSounds.ShipBell.Play();
				else if (SelectedNewBuilding)
				{
					AudioSounds.BuyButtonClick.Play();
				}
				else
				{
					AudioSounds.BuildingSelected.Play();
				}
			}
		}

		private void RemoveSelectionFromContainer(SelectedOneObject sel)
		{
			if (sel == null || sel.Container == null)
				return;

			sel.Container.RemoveAllOf<SelectionComponent>(true);
			sel.Container.RemoveAllOf<DamageRadiusComponent>(true);
			if (sel.Building != null)
			{
				foreach (var com in sel.Container.AllOf<IComponentForBuilding>())
				{
					// Rebinding to the real Building and refreshing makes the model draw at the
					// stored city position again.
					com.Building = sel.Building;
					com.UpdateModel();
				}
			}
			var moving = sel.Container.Get<IslandMovingComponent>();

			if (moving != null)
			{
				moving.Enabled = false;
				
				// для островов у компонента есть анимация и к тому же при снятии выделения для них 
				// обновляются соседи. Убрать компонент после анимации
				_deleteMovingIslandWhenDoneAnimation.Add(sel.Container);
			}
		}

		private int GetImmediateCost()
		{
			if (!_isRealBuilding)
				return 0;
			var worker = FirstWorker;
			// Also given to the confirm dialog as a callback, so the dialog can read the current
			// cost.
			return worker == null ? 0 : worker.ImmediateCompleteCost().Value;
		}

		private void ActionBuild()
		{
			if (_newBuildingDescription == null)
				return;

			// Uses the preview's working position and rotation.
			FVector position = First.Position;
			Rotation rotation = First.Rotation;
			var bldDescription = _newBuildingDescription as BuildingDescription;
			var obstacleDescription = _newBuildingDescription as ObstacleDescription;
			if (bldDescription != null)
			{
				var building = _newBuildingDescription as BuildingDescription;
				if (building != null)
				{
					// A first call with false must return Success before the real build runs. Any
					// other reply opens a dialog that can retry ActionBuild.
					ChangeCityReply reply = Share.CityService.Build(building, position, rotation, false);
					if (reply == ChangeCityReply.Success)
					{
						Share.CityService.Build(building, position, rotation);
						Buildings buildings = Share.City.Buildings;

						// позволить применить особенное действие с только что установленными зданиями один раз
						UsedImmediate = false;

						StatisticUtils.Build(building, _moved);

						// Если есть ещё пространство, предложить поставить ещё одну стену
						int maxBuildingCount = building.AvailableCount(buildings.HqLevel());
						int buildingCount = buildings.CountType(building);
						// The new building is taken as the last entry of the city building list
						// after the build.
						Building newBld = buildings[buildings.Count - 1];
						// В редакторе возможно установка уровня непосредственно при постройке
						if (Share.IsEditor && BldLevel > 0)
						{
							Share.Client.Editor.ChangeLevel(newBld.Index, BldLevel, true);
						}

						// For walls and traps, while the count is under the HQ limit, the next
						// piece of the same type is selected for placement straight away. This
						// lets lines be laid one piece after another. At the limit the selection
						// is dropped.
						if (building.IsWall || building.IsTrap)
						{
							if (buildingCount < maxBuildingCount)
							{
								var pos = FindGoodPlaceForNextWall(newBld.Description, newBld);
								_predBuilding = newBld;
								if (pos != null)
									SelectNewBuilding(building, (FVector)pos, rotation, 0.2f);
								else
									SelectNewBuilding(building, 0.2f);
							}
							else
							{
								SelectNone();
							}
						}
						else
						{
							// Other buildings become a normal real selection of the building just
							// placed.
							if ((_newBuildingDescription != null && _newBuildingDescription.DescriptionId == newBld.DescriptionId))
								SelectBuilding(newBld);
						}
					}
					else
					{
						Debug.LogWarningFormat("Build failed: {0}", reply);
						MessageBoxLayer.ShowCantBuild(this, position, rotation, ActionBuild);
					}
				}
			}
			else
			{
				// Non-building descriptions go through the editor as obstacles, and the new
				// obstacle is taken as the last entry of the list.
				ChangeCityReply reply = Share.Client.Editor.AddObstacle(obstacleDescription, position, rotation, false);
				if (reply == ChangeCityReply.Success)
				{
					Share.Client.Editor.AddObstacle(obstacleDescription, position, rotation, true);
					SelectBuilding(Share.City.Obstacles[Share.City.Obstacles.Count - 1]);
				}
			}
		}

		private FVector? FindGoodPlaceForNextWall(ICityObjectDescription newBuildingDescription, Building selectedBuilding)
		{
			FVector srcPos;
			FSize size;
			Vector? dir = null;
			if (selectedBuilding != null)
			{
				srcPos = selectedBuilding.Position;
				dir = srcPos.ToVector();
				size = selectedBuilding.Description.Size(Rotation.R0);

				// When the selected and the previous building share a description and lie on one
				// row or column, the start steps one building size further along that line. For
				// example, previous (4,5), selected (5,5) and size 1x1 give delta (1,0), so the
				// search starts at (6,5).
				if (_predBuilding != null && _predBuilding.Description.Id == selectedBuilding.Description.Id)
				{
					var delta = selectedBuilding.Position - _predBuilding.Position;
					if (delta.X * delta.Y == 0)
					{
						if (delta.X != 0)
							delta.X = delta.X < 0 ? size.Width * -1 : size.Width;
						if (delta.Y != 0)
							delta.Y = delta.Y < 0 ? size.Height * -1 : size.Height;
						srcPos = srcPos + delta;
					}
				}
			}
			else
			{
				size = new FSize(1, 1);
				srcPos = CameraOrHqPosition();
			}
			var free = WallUtils.FindGoodPlaceForNextWall(_buildingsGrid.Grid, srcPos.ToVector(), dir);
			if (free != null)
			{
				// The result is a corner cell, so half the size is added to get the centre. For
				// example, cell (7,5) with size 2x2 gives (8,6).
				srcPos = new FVector(free.Value.X + size.Width / 2, free.Value.Y + size.Height / 2);
				if (Share.City.CheckLocation(newBuildingDescription, srcPos, Rotation.R0, null, BaseBuildBorder()) == ChangeCityReply.Success)
					return srcPos;
			}
			return null;
		}

		private void ActionImmediate()
		{
			if (!_isRealBuilding)
				return;
			var worker = FirstWorker;
			if (worker != null && worker.ImmediateCompleteAvailable)
			{
				// A zero cost completes right away. Otherwise the user must confirm.
				if (GetImmediateCost() == 0)
				{
					DoActionImmediate();
				}
				else if (First.Building != null)
				{
					MessageBoxLayer.ShowConfirmImmediate(FirstBuilding.Description, GetImmediateCost, DoActionImmediate);
				}
				else if (First.Obstacle != null)
				{
					MessageBoxLayer.ShowConfirmImmediate(First.Obstacle.Description, GetImmediateCost, DoActionImmediate);
				}
			}
		}

		private void DoActionImmediate()
		{
			if (!_isRealBuilding || First == null)
				return;

			// Marks that the immediate action was used; a new build or upgrade clears the mark.
			UsedImmediate = true;

			if (First.Building != null)
			{
				var worker = First.Building.Worker();
				if (worker != null)
					Share.CityService.ImmediateBuild(worker.Owner.FindIndex(First.Building));
			}
			else if (First.Obstacle != null)
			{
				var worker = First.Obstacle.Worker();
				if (worker != null)
					Share.CityService.ImmediateBuild(worker.Owner.FindIndex(First.Obstacle));
			}
		}

		private void ActionUpgrade()
		{
			if (!_isRealBuilding || FirstBuilding == null)
				return;

			if (QuestsUtils.InTutorial())
				Share.Statistic.SendEvent("1st_improve_town_hall", true);

			var upgr = new List<Building>();
			Cost tot2;
			// The upgrade dialog shows the first lowest-level building and the group size.
			// DoActionUpgrade rebuilds the list when it runs.
			MakeUpgradeList(upgr, out tot2);
			Building bld = upgr[0];

			Share.PrimaryScenes.ShowBuildingUpgrade(bld, DoActionUpgrade, upgr.Count);
		}

		private void DoActionUpgrade()
		{
			// группой можно улучшать, только если все здания одного уровня
			if (_selectedObjects.Count == 0 || !_isRealBuilding)
				return;

			var upgr = new List<Building>();
			Cost cost;
			MakeUpgradeList(upgr, out cost);
			int bldCount = upgr.Count;

			ChangeCityReply reply = ChangeCityReply.Success;
			// Every building is checked with false before any upgrade. The loop stops at the first
			// failing reply.
			foreach (Building bld in upgr)
			{
				reply = Share.CityService.Upgrade(bld.Index, false);
				if (reply != ChangeCityReply.Success)
					break;
				// A disarmed trap stops the whole group upgrade with a warning before anything is
				// upgraded.
				if (bld is TrapBuilding && (bld as TrapBuilding).Disarmed)
				{
					MessageBoxLayer.Warning(LangUtils.Lang("MessageBox.UpgradeDisarmedTrap"), true);
					return;
				}
			}

			if (bldCount > 1)
			{
				Cost totalUpgradeCost = upgr[0].NextLevelDescription.Cost;
				// При групповом улучшении нужно помнить, что попытка улучшения каждого отдельного
				// здания может быть успешной, но, если у пользователя не хватает ресурсов на
				// все улучшением - нужно запретить все улучшения
				if (Share.City.Resources.Value[totalUpgradeCost.Resource] < totalUpgradeCost.Value * bldCount)
					reply |= ChangeCityReply.NoResources;
			}

			if (reply == ChangeCityReply.Success)
			{
				UsedImmediate = false;

				bool first = true;
				// Statistics are sent once, for the first building, with the group size.
				foreach (Building bld in upgr)
				{
					if (first)
					{
						StatisticUtils.Upgrade(bld, upgr.Count);
						first = false;
					}
					Share.CityService.Upgrade(bld.Index);
				}
			}
			else if ((reply & ChangeCityReply.LowHq) == ChangeCityReply.LowHq)
				MessageBoxLayer.ShowLowHq(FirstBuilding, _scene.SelectHq);
			else
				MessageBoxLayer.ShowCantUpgrade(FirstBuilding, DoActionUpgrade, bldCount);
		}

		private void ActionDowngrade()
		{
			if (!_isRealBuilding || FirstBuilding == null)
				return;
			DoActionDowngrade();
		}

		/// <summary>
		/// Runs through the editor service. Every selected building is checked for level−1 first,
		/// and a selected object without a building ends the action silently. The change is applied
		/// to all only if every check returned Success.
		/// </summary>
		private void DoActionDowngrade()
		{
			if (_selectedObjects.Count == 0 || !_isRealBuilding)
				return;

			ChangeCityReply reply = ChangeCityReply.Success;
			int lowLevel = 0;
			var editor = Share.Client.Editor;
			foreach (SelectedOneObject bldObj in _selectedObjects)
			{
				Building bld = bldObj.Building;
				if (bld == null)
					return;

				if (lowLevel == 0)
					lowLevel = bld.Level;

				reply = editor.ChangeLevel(bld.Index, bld.Level - 1, false);
				if (reply != ChangeCityReply.Success)
					break;
			}

			if (reply == ChangeCityReply.Success)
			{
				foreach (SelectedOneObject bldObj in _selectedObjects.ToArray())
					editor.ChangeLevel(bldObj.Building.Index, bldObj.Building.Level - 1, true);
				// lowLevel is the first building's level. Going down from level 1 is reported as
				// removing the line.
				if (lowLevel == 1)
					MessageBoxLayer.Warning("The line has been removed", true);
				else
					MessageBoxLayer.Warning("The line has been downgraded from " + lowLevel + " to " + (lowLevel - 1));
			}
			else
			{
				Debug.LogFormat("Failed to downgrade the line: {0}", reply);
				MessageBoxLayer.Warning("Failed to downgrade the line: " + reply);
			}
		}

		private void ActionCollect()
		{
			MineBuilding mine = FirstBuilding as MineBuilding;
			if (mine != null)
				ActionCollect(mine);
		}

		/// <summary>
		/// Collects from every finished mine of the given resource that has something available.
		/// After the first failure, warnings are turned off so at most one appears. Returns true if
		/// anything was collected.
		/// </summary>
		private bool DoCollectFromAllMine(ResourceId res)
		{
			bool showWarning = true;
			bool collected = false;
			var buildings = Share.City.Buildings;
			for (int i = 0; i < buildings.Count; i++)
			{
				MineBuilding mine = buildings[i] as MineBuilding;
				if (mine != null && !mine.UnderConstruction && mine.MineLevel.ProductionResource == res)
				{
					if (mine.ResourceAvailable() > 0)
					{
						if (DoCollectFromMine(mine, showWarning))
							collected = true;
						else
							showWarning = false;
					}
				}
			}

			UpdateActions();
			return collected;
		}

		private bool DoCollectFromMine(MineBuilding mine, bool showWarning)
		{
			ChangeCityReply reply = Share.CityService.Collect(mine.Index, false);
			if (reply == ChangeCityReply.Success)
			{
				int amount = mine.ResourceAvailable();
				var capacityResourceA = Share.City.Buildings.ResourceCapacityAvailable(mine.MineLevel.ProductionResource);
				// The amount shown is capped by free storage. For example, 500 available with room
				// for 300 shows 300.
				if (capacityResourceA < amount) amount = capacityResourceA;
				if (amount > 0)
				{
					Share.CityService.Collect(mine.Index);

					FVector pos;
					// A selected mine shows the effect at its working position, so it matches the
					// model.
					if (FirstBuilding == mine)
					{
						pos = First.Position;
					}
					else
					{
						pos = mine.Position;
					}
					_scene.ShowResourceCollectEffect(mine.MineLevel.ProductionResource, amount, pos);
					return true;
				}
			}
			if (showWarning)
			{
				if (reply == ChangeCityReply.StorageFilled)
					MessageBoxLayer.Warning(LangUtils.Lang("Warning.StorageFilled"));
				else
					Debug.LogWarningFormat("Failed to collect: {0}", reply);
			}

			return false;
		}

		private void ActionCancel()
		{
			if (_isRealBuilding && FirstBuilding != null)
			{
				string bldName = FirstBuilding.Description.DisplayName();
				// Level 0 or below means the building is still under construction rather than
				// being upgraded, which picks the text.
				string message = FirstBuilding.Level <= 0
					 ? LangUtils.Lang("MessageBox.CancelBuilding.Question", bldName)
					 : LangUtils.Lang("MessageBox.CancelUpgrading.Question", bldName);
				MessageBoxLayer.ShowCancelBuildingConfirmation(FirstBuilding, message, DoActionCancel);
			}
			else
			{
				// A new placement is cancelled right away without confirmation.
				if (QuestsUtils.InTutorial() && First != null)
				{
					Share.Statistic.SendRepeatingEvent("tutorial_build_" + ((BuildingDescription)First.Description).Name + "_cancel", null, true, true);
				}
				DoActionCancel();
			}
		}

		private void ActionReload()
		{
			TrapBuilding trap = FirstBuilding as TrapBuilding;
			if (trap != null)
			{
				Cost cost;
				// A first call with false gives the cost. NoResources opens a dialog that can
				// retry this action.
				ChangeCityReply reply = Share.CityService.ReloadTrap(trap.Index, out cost, false);
				if (reply == ChangeCityReply.NoResources)
				{
					MessageBoxLayer.ShowNotEnough(cost, ActionReload);
				}
				else if (reply == ChangeCityReply.Success)
				{
					Share.CityService.ReloadTrap(trap.Index, out cost);
					UpdateActions();
				}
				else
				{
					Debug.LogWarning("Error ActionReload=" + reply);
				}
			}
		}

		private void ActionReloadAll()
		{
			// Стоимость перезагрузки всех ловушек
			Cost cost;
			// Trap index −1 selects the all-traps variant, with the same check-then-run steps as
			// ActionReload.
			ChangeCityReply reply = Share.CityService.ReloadTrap(-1, out cost, false);
			if (reply == ChangeCityReply.NoResources)
			{
				MessageBoxLayer.ShowNotEnough(cost, ActionReloadAll);
			}
			else if (reply == ChangeCityReply.Success)
			{
				Share.CityService.ReloadTrap(-1, out cost);
				UpdateActions();
			}
			else
			{
				Debug.LogWarning("Error ActionReloadAll=" + reply);
			}
		}

		private void ActionMyClan()
		{
			Share.PrimaryScenes.ShowMyClan();
		}

		public void ActionRequestTroops()
		{
			if (Share.User.Clan.Empty)
				return;
			// The dialog gets a predicate that stays true while the next request time is still
			// ahead of the city clock.
			ClanClientUtils.RequestTroopsDialog(() => Share.City.Weapons.ClanUnits.NextRequest > Share.City.Now, UpdateActions);
		}

		private void DoActionCancel()
		{
			IWorker worker = FirstWorker;
			if (worker != null)
			{
				// Cancelling works on the worker's index in the city worker list. Without a worker
				// the selection is just dropped.
				int index = Share.City.Workers.IndexOf(worker);
				ChangeCityReply reply = Share.CityService.Cancel(index);
				if (reply != ChangeCityReply.Success)
					Debug.LogFormat("Failed cancel worker: {0}, index={1}", worker, index);
			}
			else
			{
				SelectNone();
			}
		}

		private void ActionRemoveObstacle()
		{
			if (First != null && First.Obstacle != null)
			{
				// Graves are logged and deselected instead of removed.
				if (First.Obstacle.IsGrave)
				{
					Debug.LogError("Selected obstacle grave=" + First.Obstacle);
					SelectNone();
					return;
				}

				DoRemoveObstacle(First.Obstacle);
			}
		}

		private void DoRemoveObstacle(Obstacle obstacle)
		{
			if (obstacle == null)
				return;

			// A first call with false must succeed. Otherwise a dialog offers to retry through
			// ActionRemoveObstacle.
			ChangeCityReply reply = Share.CityService.RemoveObstacle(obstacle.Index, false);
			if (reply == ChangeCityReply.Success)
			{
				StatisticUtils.RemoveObstacle(obstacle);
				Share.CityService.RemoveObstacle(obstacle.Index);
				UpdateActions();
			}
			else
			{
				MessageBoxLayer.ShowCantRemoveObstacle(obstacle, ActionRemoveObstacle);
			}
		}

		private void ActionResearch()
		{
			LaboratoryBuilding lab = FirstBuilding as LaboratoryBuilding;
			if (lab != null)
				Share.PrimaryScenes.ShowLaboratory(lab);
		}

		private void ActionProduce()
		{
			if (QuestsUtils.InTutorial())
				Share.Statistic.SendEvent("1st_make_process", true);

			ProducerBuilding producer = FirstBuilding as ProducerBuilding;
			if (producer != null)
				Share.PrimaryScenes.ShowArmy(producer);
		}

		private void ActionInfo()
		{
			if (FirstBuilding != null)
			{
				if (QuestsUtils.InTutorial())
					Share.Statistic.SendRepeatingEvent("tutorial_" + FirstBuilding.Description.Name + "_info", null, true, true);
				Share.PrimaryScenes.ShowBuildingInfo(FirstBuilding);
			}
			else if (First != null && First.Obstacle != null)
			{
				_obstacleQuests.ShowObstacleInfo(First.Obstacle);
			}
		}

		private void ActionGotoPve()
		{
			SelectNone();
			Share.PrimaryScenes.ShowPveScene();
		}

		private void ActionBoost()
		{
			if (FirstBuilding != null)
			{
				// Casts the first building to IBoostable; the same Reuse value goes to both the
				// check and the real call.
				var reply = Share.Client.City.Boost(FirstBuilding.Index, ((IBoostable)FirstBuilding).Reuse(), false);
				if (reply == ChangeCityReply.Success)
				{
					Share.Client.City.Boost(FirstBuilding.Index, ((IBoostable)FirstBuilding).Reuse());
				}
				else
				{
					MessageBoxLayer.ShowCantBoost(FirstBuilding, reply);
				}
			}
		}

		private void ActionBoostAll()
		{
			if (FirstBuilding != null)
			{
				Cost cost;
				// Only NoResources is shown to the user. Other failures are ignored.
				ChangeCityReply reply = Share.Client.City.BoostAll(FirstBuilding.Description, out cost, false);
				if (reply == ChangeCityReply.Success)
				{
					Share.Client.City.BoostAll(FirstBuilding.Description, out cost);
				}
				else if (reply == ChangeCityReply.NoResources)
				{
					MessageBoxLayer.ShowNotEnough(cost, null);
				}
			}
		}

		private void ActionXBowMode()
		{
			var b = FirstBuilding;
			var xbow = b as TowerBuilding;
			if (xbow != null && xbow.Description.SpecialType == SpecialBuilding.TurretXBow)
			{
				// Toggles between mode 0 and mode 1. Mode 1 is announced as ground targets and 0
				// as both.
				int mode = xbow.Mode == 0 ? 1 : 0;
				Share.Client.City.ChangeTowerMode(xbow.Index, mode);
				if (mode == 1)
				{
					MessageBoxLayer.Warning(LangUtils.Lang("WeaponInfo.Targets") + " " + LangUtils.Lang("WeaponInfo.Targets.Ground"), false);
				}
				else
				{
					MessageBoxLayer.Warning(LangUtils.Lang("WeaponInfo.Targets") + " " + LangUtils.Lang("WeaponInfo.Targets.Both"), false);
				}

				UpdateTowerWithMode(_scene.GetBuildingContainer(xbow));
			}
		}

		private void ActionRotate()
		{
			var b = FirstBuilding;
			var ward = b as TowerBuilding;
			// Air sweepers turn their direction instead of the selection.
			if (ward != null && ward.Description.SpecialType == SpecialBuilding.TurretAirSweeper)
			{
				Share.Client.City.ChangeTowerMode(ward.Index, ward.RotatedDirectionInMode());
				UpdateTowerWithMode(_scene.GetBuildingContainer(ward));
				return;
			}

			if (_selectedObjects.Count < 2)
				return;

			// Every other object turns 90° counter-clockwise around First with (x,y) → (−y,x). For
			// example, offset (2,0) becomes (0,2), and (0,2) becomes (−2,0). A single selection
			// has nothing to turn.
			FVector orig = First.Position;
			// все здания выделенной линии нужно повернуть против часовой стрелки вокруг base
			for (int i = 1; i < _selectedObjects.Count; i++)
			{
				var obj = _selectedObjects[i];

				// преобразовать в относительные основного
				FVector delta = obj.Position - orig;
				// против часовой стрелки
				FInt s = delta.X;
				delta.X = delta.Y * -1;
				delta.Y = s;

				obj.Position = delta + orig;
			}

			// The pivot becomes the fallback good position for the commit that follows.
			_movingCorrectPosition = orig;

			// Commits right away. Success briefly shows the border, and failure leaves it marked
			// wrong.
			bool moveSuccess = UpdatePosition(true);
			_buildingsGrid.BorderHome.MovingOn = !moveSuccess;
			if (moveSuccess)
			{
				_buildingsGrid.BorderHome.ShowThenHideForHome();
			}
			else
			{
				_buildingsGrid.BorderHome.UpdateMoving(true);
			}
		}

		/// <summary>
		/// Scratch lists kept as fields, so they are reused between calls instead of being
		/// allocated again.
		/// </summary>
		private readonly List<IBuilding> _tmpSelectedBuildings = new List<IBuilding>();
		private readonly List<IUpdatableComponent> _tmpUpdatable = new List<IUpdatableComponent>();

		private void ActionSelectLine()
		{
			if (!_isRealBuilding || FirstBuilding == null)
				return;

			_tmpSelectedBuildings.Clear();
			foreach (SelectedOneObject obj in _selectedObjects)
				_tmpSelectedBuildings.Add(obj.Building);

			List<IBuilding> list;
			// SelectLine returns the full line and sets _nextSelectMultiLevel. Buildings already
			// selected are skipped, and the rest are added with selection components.
			BuildingsUtils.SelectLine(Share.City.Buildings, _tmpSelectedBuildings,
				out list, out _nextSelectMultiLevel);
			if (list.Count > 0)
			{
				foreach (IBuilding building in list)
				{
					if (_tmpSelectedBuildings.Contains(building))
						continue;
					var cont = _scene.GetBuildingContainer(building);
					SelectedOneObject data = new SelectedOneObject(building, cont);
					SelectedObjectsAdd(data);
				}
			}

			UpdateActions();
		}

		/// <summary>
		/// turnOff enables or disables an existing moving component. A new one is created only when
		/// enabling, and only for a container that has an island model.
		/// </summary>
		private void UpdateMovingIsland(SelectedOneObject oneObject, bool turnOff)
		{
			if (oneObject == null || oneObject.Container == null)
				return;
			var movingComponent = oneObject.Container.Get<IslandMovingComponent>();
			if (movingComponent != null)
			{
				movingComponent.Enabled = !turnOff;
			}
			else if (!turnOff)
			{
				var modelComponent = oneObject.Container.Get<IslandModelComponent>();
				if (modelComponent != null)
				{
					var moving = oneObject.Container.Add(new IslandMovingComponent(oneObject.AsBuilding, modelComponent));
					moving.Root.transform.SetParent(_scene.Root.transform);
				}
			}
		}
		#endregion Private Members
	}
}
