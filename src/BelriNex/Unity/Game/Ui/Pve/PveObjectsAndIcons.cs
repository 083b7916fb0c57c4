/*
 * Builds and maintains the PvE map's on-screen objects: icons, monster and treasure models, quest
 * markers, cell highlights and the player's ship, all kept in one component container per map
 * cell. Redraw walks every cell and dispatches each cell content or new event to a Visit method
 * through the visitor interfaces, with the cell passed implicitly in _tempPos. Icons are
 * double-buffered: at the start of a pass the previous pass's list becomes the removal candidates,
 * any icon found again is moved back to the current list, and whatever is left is removed from its
 * container at the end. Update ticks the ship animation and every updatable component, and re-runs
 * Redraw once a factory-destruction pause ends. Init runs lazily on the first Redraw or Update
 * after construction or Exit, and Exit tears everything down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Geometry;
using BelriNex.Client.Net;
using BelriNex.Model.Config;
using BelriNex.Model.Pve;
using BelriNex.Model.Types;
using BelriNex.Unity.Game.Components.Pve;
using Unity.Bundles;
using Unity.Utils;
using static global::Unity.Utils.PoolManager;
using UnityEngine;
using Object = UnityEngine.Object;
using Resources = BelriNex.Model.Types.Resources;

namespace BelriNex.Unity.Game.Ui.Pve
{
	public class PveObjectsAndIcons : ICellContentVisitor, IPveEventContentVisitor, IMapFiller
	{
        /// <summary>
        /// Both names are loaded through PveLinks in Init; OnEffectLoaded compares the returned
        /// name with ResourcesOpenCellPrefab to recognise its prefab.
        /// </summary>
        const string ResourcesAngarPrefab = "Angar";
		const string ResourcesOpenCellPrefab = "OpenCell";
		/// <summary>
		/// Off-map key whose container holds the ship progress icon and the warning icon; those are
		/// added with container.Add rather than AddNewIcon, so the end-of-Redraw sweep never
		/// removes them.
		/// </summary>
		static readonly Vector NegativePos = new Vector(-1, -1);

		/// <summary>
		/// In seconds, compared against Time.time minus _animationDestroyFactoryStartTime.
		/// </summary>
		const float AnimationDestroyFactoryPauseBeforeRuined = 2;
		/// <summary>
		/// The eight neighbour offsets around a cell, used to offer exploration of cells next to
		/// the ship.
		/// </summary>
		static readonly Vector[] NearPositions = new[] { new Vector(-1, 1), new Vector(0, 1), new Vector(1, 1), new Vector(-1, 0), new Vector(1, 0), new Vector(-1, -1), new Vector(0, -1), new Vector(1, -1) };

		readonly PoolManager.PoolOne _iconPoolAddResource;
		readonly PoolManager.PoolOne _iconWarning;
		readonly PoolManager.PoolOne _iconPoolShipProgressbar;
		readonly PoolManager.PoolOne _iconPoolExploring;
		readonly PoolManager.PoolOne _iconPoolCampaign;
		readonly PoolManager.PoolOne _iconPoolNpc;
		readonly PoolManager.PoolOne _iconPoolTreasure;
		readonly PoolManager.PoolOne _iconPoolWork;
		readonly PoolManager.PoolOne _iconPoolDeadUnit;
		readonly PoolManager.PoolOne _iconPoolQuestPoint;
		/// <summary>
		/// Not readonly: assigned only when the OpenCell prefab finishes loading, and set back to
		/// null by Exit.
		/// </summary>
		PoolManager.PoolOne _effectOpenCell;
		readonly Func<Vector, bool> _doCellClick;
		/// <summary>
		/// One container per cell position; entries are created on demand by GetContainerOrCreate
		/// and removed only by Exit.
		/// </summary>
		readonly Dictionary<Vector, Container<IComponent>> _containers;
		readonly PveIconExploreCellComponent.PveActionAtCell _doReveal;
		readonly PveIconWithName.PveActionString _doStartCampaign;
		readonly PveIconWithName.PveActionString _doStartNpc;
		readonly PveQuestPoint.PveActionQuestPoint _doQuestPoint;
		readonly Action _doUnloadHold;
		readonly PveIconWorkComponent.PveStartWork _doStartWork;
		readonly Action<int, Vector> _doMonsterClick;
		readonly Action<Resources, Vector> _doTreasureClick;
		/// <summary>
		/// Reused buffer that path.ExploringInfo fills with each exploring cell and its remaining
		/// time.
		/// </summary>
		readonly List<KeyValuePair<Vector, TimeSpan>> _tempExploringList = new List<KeyValuePair<Vector, TimeSpan>>();
		readonly Transform _modelsParent;
		readonly PoolManager _iconPoolManager;
		readonly GameObject _unknownMonsterPrefab;
		readonly PveMapIslands _islands;
		readonly PveFactoryGhosts _factoryGhosts;
		/// <summary>
		/// Rebuilt on each Redraw: quest cells are inserted at the front and other cells appended,
		/// and ShowTutorialCellNearShip takes the last entry, so a non-quest neighbour is picked
		/// before a quest one.
		/// </summary>
		readonly List<Vector> _tutorialCellNearShip = new List<Vector>();
		readonly List<Vector> _questPoints = new List<Vector>();
		/// <summary>
		/// Scratch lists for Container.GetAllOf so no list is allocated per call.
		/// </summary>
		readonly List<UiJointTransformComponent> _tmpUiJoint = new List<UiJointTransformComponent>();
		readonly List<IUpdatableComponent> _tmpUpdatable = new List<IUpdatableComponent>();
        readonly PveShipAnimationController2 _myShipAnimation;


		/// <summary>
		/// Instances of the Angar prefab, created on load and destroyed by Exit.
		/// </summary>
		List<GameObject> _rootObjects;

		/// <summary>
		/// Icons added or confirmed during the current Redraw; _lastIcons holds the previous pass's
		/// icons that have not been found again yet.
		/// </summary>
		List<OldIcons> _currentIcons;
		List<OldIcons> _lastIcons;

		/// <summary>
		/// Current cell for the Visit methods, which receive only the content; it must be set
		/// before each Accept call.
		/// </summary>
		Vector _tempPos;
		/// <summary>
		/// _tmpContainersList is a snapshot of _containers.Values rebuilt only when the count
		/// changes, which holds because containers are only added between Exits.
		/// </summary>
		int _lastContainersCount;
		Container<IComponent>[] _tmpContainersList;
		PveWarningComponent _warningIconComponent;

		bool _inited;
		/// <summary>
		/// Name of the campaign whose factory explosion is playing; cleared by Update after the
		/// pause, which triggers a Redraw.
		/// </summary>
		String _animationDestroyFactoryName;
		float _animationDestroyFactoryStartTime;
		GameObject _animationDestroyFactoryExplosion;

		public PveObjectsAndIcons(Transform parent, Transform iconsLayer, Func<Vector, bool> doCellClick,
			PveIconExploreCellComponent.PveActionAtCell doReveal,
			PveIconWithName.PveActionString doStartCampaign,
			PveIconWorkComponent.PveStartWork doStartWork,
			PveIconWithName.PveActionString doStartNpc,
			PveQuestPoint.PveActionQuestPoint doQuestPoint,
			Action doUnloadHold,
			ResourceCollectEffect onCollectResources,
			Action<int, Vector> doMonsterClick,
			Action<Resources, Vector> doTreasureClick)
		{
			_doCellClick = doCellClick;
			_doReveal = doReveal;
			_doStartCampaign = doStartCampaign;
			_doStartWork = doStartWork;
			_doStartNpc = doStartNpc;
			_doQuestPoint = doQuestPoint;
			_doUnloadHold = doUnloadHold;
			_doMonsterClick = doMonsterClick;
			_doTreasureClick = doTreasureClick;
			_containers = new Dictionary<Vector, Container<IComponent>>();
            _currentIcons = new List<OldIcons>();
            _lastIcons = new List<OldIcons>();
			// Each pool below is created once here; Init resets their sizes on every
			// initialization.
			var bundless = Share.PrefabLinks.UiLinks;

			_iconPoolManager = new PoolManager(iconsLayer);
			_iconWarning = _iconPoolManager.CreatePool(bundless.GetPrefab("PveWarning"), 1);
			_iconPoolShipProgressbar = _iconPoolManager.CreatePool(bundless.GetPrefab("PveShipIcons"), 1);
			_iconPoolExploring = _iconPoolManager.CreatePool(bundless.GetPrefab("PveExploreTimer"), 3);
			_iconPoolCampaign = _iconPoolManager.CreatePool(bundless.GetPrefab("PveCampaing"), 4);
			_iconPoolWork = _iconPoolManager.CreatePool(bundless.GetPrefab("PveWork"), 4);
			_iconPoolNpc = _iconPoolManager.CreatePool(bundless.GetPrefab("PveNpc"), 4);
			_iconPoolTreasure = _iconPoolManager.CreatePool(bundless.GetPrefab("PveCollectTreasure"), 1);
			_iconPoolQuestPoint = _iconPoolManager.CreatePool(bundless.GetPrefab("PveQuestPoint"), 2);
			_iconPoolAddResource = _iconPoolManager.CreatePool(Share.PrefabLinks.GetIconPrefab(UiIconType.AddResource), 8);
			_iconPoolDeadUnit = _iconPoolManager.CreatePool(bundless.GetPrefab("PveDeadUnitIcon"), 8);
			// Outside debug builds this stays null, so monster models get no fallback prefab.
			if (Debug.isDebugBuild || Share.IsDebug)
				_unknownMonsterPrefab = Share.PrefabLinks.PveLinks.UnknownMonster;

			// The models root is created once here under parent and survives Exit; islands, ship,
			// ghosts, explosions and root objects all hang under it.
			_modelsParent = new GameObject("Objects").transform;
			_modelsParent.SetParent(parent, false);
			// PveMapIslands is given UpdateIconsAt so it can re-target the icons at given cells to
			// their current buildings.
			_islands = new PveMapIslands(_modelsParent, UpdateIconsAt);
			// The ship animation gets GetContainerOrCreate, so it shares this class's per-cell
			// containers, plus the resource and dead-unit effect callbacks.
			_myShipAnimation = new PveShipAnimationController2(_modelsParent, GetContainerOrCreate, onCollectResources, PlayDeadUnitEffect);

			_factoryGhosts = new PveFactoryGhosts(_modelsParent);
		}

		public Vector3 ShipPosition
		{
			get { return _myShipAnimation.ShipModel.transform.position; }
		}

        public bool MoveToBase
        {
            get { return _myShipAnimation.MoveToBase; }
        }

		public PveMap Map
		{
			get { return Share.User.Pve.Map; }
		}

		public PveConfig Config
		{
			get { return Share.User.Config.Pve; }
		}

		public PveService Service
		{
			get { return Share.Client.Pve; }
		}

		/// <summary>
		/// False until PveLinks exists and reports all its bundles loaded.
		/// </summary>
		public bool AllLoaded
		{
			get
			{
				var links = Share.PrefabLinks.PveLinks;
				return links != null && links.AllBundlesLoaded;
			}
		}

		public bool WaitAnimation
		{
			// True while the explosion object is set, or within the pause; for example, with a
			// start at Time.time 10, at 11.5 the difference 1.5 is below 2.
			get { return _animationDestroyFactoryExplosion != null || Time.time - _animationDestroyFactoryStartTime < AnimationDestroyFactoryPauseBeforeRuined; }
		}

        public void DoShowWarning(string langKey, Vector pos)
        {
            // The warning component exists only after Init, so before it this call does nothing.
            if(_warningIconComponent != null)
                _warningIconComponent.Init(langKey, pos);
        }


		#region ShipAnimations

        public void ShowResourceCollectEffect(ResourceId resourceId, int count, Vector3 unityPosition, bool useTextOffset = false)
        {
            // Zero or negative counts show nothing, neither the effect nor the "+count" text.
            if (count <= 0)
                return;

            var effect = Share.PrefabLinks.GetResourceCollectEffect(resourceId);
            if(effect != null)
            {
                // The particle effect comes from the shared PvePool and is skipped when no effect
                // is linked for this resource, but the floating text is still shown.
                var panelGo = Share.Pools.PvePool.GetFromPool(effect, 1);
                panelGo.transform.position = unityPosition;
            }

            var addResource = _iconPoolAddResource.GetPooledObject(1);
            var addResourceComponent = addResource.Model.GetComponent<Ui.Home.AddResources>();
            // The text is raised 1.5 units; with useTextOffset each resource id is stacked
            // further, e.g. an id whose int value is 3 gives 1.5 + 6 = 7.5.
            unityPosition.y += 1.5f + ( useTextOffset ? 2.0f * (int)resourceId : 0);
            addResourceComponent.StartAnimation(resourceId, "+" + count, unityPosition, addResource);


        }

        public void ShowResourceCollectEffect(ResourceId resourceId, int count, Vector position, bool useTextOffset = false)
        {
            // Converts a map cell to its view-space centre and delegates to the Vector3 overload.
            ShowResourceCollectEffect(resourceId, count, ViewPve.CellCenter2View(position), useTextOffset);
        }

        #endregion

        /// <summary>
        /// Resolves a click by the collider's parent object and by the cell under the centre of the
        /// collider bounds; island colliders go to OnIslandClick, others only count when that cell
        /// holds a monster model.
        /// </summary>
        public bool ApplyClick(Collider collider, out bool clickToIsland)
		{
			// A collider without a parent is neither an island nor a cell object, so the click is
			// not handled.
			if (collider.transform.parent == null)
			{
				clickToIsland = false;
				return false;
			}
            var go = collider.transform.parent.gameObject;

            Vector v;

            {
                var b = collider.bounds;         
                v = ViewPve.View2Model(b.center);
            }

            var islandComponent = go.GetComponent<PveMapIsland>();
			clickToIsland = islandComponent != null;
			if (clickToIsland)
				return OnIslandClick(v);

			Container<IComponent> container;
			if (_containers.TryGetValue(v, out container))
			{
				var monster = container.Get<PveMonsterComponent>();
				if (monster != null)
				{
					OnMonsterClick(monster);
					return true;
				}
			}
			
			return false;
		}

		public void RestartAnimation()
		{
            _myShipAnimation.RestartAnimation();
		}

        public void ClickToNothing()
        {
            _myShipAnimation.ClickToNothing();
        }

		/// <summary>
		/// Also passed to the ship animation as its dead-unit callback; the count is shown negated
		/// as a loss.
		/// </summary>
		public void PlayDeadUnitEffect(int unitid, int level, int count, Vector position) 
		{
			var pos = ViewPve.CellCenter2View(position);

            var a1 = Share.PrefabLinks.UnitLinks.GetWeaponSprite(WeaponType.Unit, unitid, level);


            var a = _iconPoolDeadUnit.GetPooledObject(4);
            var b = a.Model.GetComponent<PveDeadUnitIcon>();
		    b.Run(a1, -count, pos, a);
		}
        public PveMapIsland.PveFactoryType GetFactoryIdAt(Vector pos)
        {
            return _islands.GetFactoryIdAt(pos);
        }

		/// <summary>
		/// Rebuilds all map icons for the current model state. Order matters: Init before any icon
		/// work, the icon-list swap before the visits, quest points after all content so
		/// AddQuestPoint can see the other icons already placed in this pass, and the leftover
		/// sweep last.
		/// </summary>
		public void Redraw()
		{
			var map = Map;
			var config = Config;
			var path = map.Path;
			var userPos = Share.PveAnimator.GetPosition();
			var animationNow = Share.PveAnimator.InAnimation;
			// Captured before Init sets _inited, so the ship update at the end runs only on the
			// pass that initialised.
			var firstInit = !_inited;
		
			// Fills _questPoints with the quest map places, used below to prefer tutorial targets.
			QuestsUtils.AllMapPlaces(_questPoints);

			if (!_inited)
				Init();

			// Swap: last pass's current icons become removal candidates and the emptied old list
			// collects this pass's icons; GetContainerAndComponent moves re-found icons back.
			var old = _lastIcons;
			_lastIcons = _currentIcons;
			_currentIcons = old;

			_tutorialCellNearShip.Clear();

			var cols = map.Cols;
			var rows = map.Rows;
			// fill map by cells
			for (var row = rows - 1; row >= 0; row--)
			{
				// Rows run from the top down and columns left to right, so visit order is fixed
				// for every pass.
				for (var col = 0; col != cols; col++)
				{
					// Must be set before Accept, because every Visit method reads the cell from
					// _tempPos.
					_tempPos = new Vector(col, row);

					ICellContent content;
					var cell = map[_tempPos];
					content = cell.Content;
					var revealed = map.Revealed(_tempPos);
					if (revealed)
					{
						if (content != null)
						{
							content.Accept(this);
							// Only while the ship is not animating, a revealed campaign cell at
							// SMagnitude 1 from the ship that is also a quest place becomes a
							// tutorial target.
							if (!animationNow && content is PveCampaign)
							{
								var d = _tempPos - userPos;
								if (d.SMagnitude == 1 && _questPoints.Contains(_tempPos))
									_tutorialCellNearShip.Insert(0, _tempPos);
							}
						}
					}
					else
					{
						// Explored but unrevealed cells get an explore icon with no remaining
						// time; neighbours of the ship are tutorial candidates, quest places at
						// the front.
						if (map.Explored(_tempPos))
						{
							if (!animationNow)
							{
								var d = _tempPos - userPos;
								if (d.SMagnitude == 1)
								{
									if (_questPoints.Contains(_tempPos))
										_tutorialCellNearShip.Insert(0, _tempPos);
									else
										_tutorialCellNearShip.Add(_tempPos);
								}
							}
							AddExploreIcon(config, _tempPos, TimeSpan.Zero);
						}
					}
					// Ghosts are set for every campaign cell, with the flag true when the cell is
					// not yet revealed.
					if (content is PveCampaign)
						_factoryGhosts.SetFactory(_tempPos, !revealed);
				}
			}

			// add exploring cells
			if (path.Status == PveStatus.Explore)
			{
				// Cells currently being explored get their icons with the real remaining time,
				// refreshing any icon placed by the cell loop.
				path.ExploringInfo(_tempExploringList);
				for (var i = 0; i < _tempExploringList.Count; i++)
				{
					var kv = _tempExploringList[i];
					AddExploreIcon(config, kv.Key, kv.Value);
				}
			}

			// Neighbours of the ship whose configured ExploreTime is TimeSpan.MaxValue and that
			// are not revealed get an explore icon, but not while the ship is animating.
			if (!Share.PveAnimator.InAnimation)
			{
				// add unexplored new cells
				var currentPosition = path.Position;
				var cfg = map.ConfigMap;
				foreach (var nearPosition in NearPositions)
				{
					var v = currentPosition + nearPosition;
					if (cfg.InMap(v))
					{
						var cell = cfg.GetCell(v);
						if (cell.ExploreTime >= TimeSpan.MaxValue)
							if (!map.Revealed(v))
								AddExploreIcon(config, v, TimeSpan.Zero);
					}
				}
			}

			// add new events
			foreach (var evt in Share.PveAnimator.GetNewEventsAll())
			{
				// New events are drawn only on revealed cells, using the same visitor as cell
				// content.
				_tempPos = evt.Position;
				if (map.Revealed(_tempPos))
					evt.Content.Accept(this);
			}

			// add quest icons
			foreach (var quest in QuestsUtils.TakenPve())
			{
				var points = quest.Points;
				if (points == null)
					continue;

				int length = points.Length;
				for (int i = 0; i < length; ++i)
				{
					var v = points[i];

					// No quest marker is placed on the ship's own cell.
					if (v == userPos)
						continue;

					// For quests with two or more points, a revealed point must hold matching
					// content (see CorrectQuestContent); single-point quests always get a marker.
					if (length >= 2 && map.Revealed(v))
					{
						var cell = map[v];
						if (!CorrectQuestContent(cell.Content, quest, v))
							continue;
					}

					AddQuestPoint(v);
				}
			}

			// Islands are updated after all icons are placed.
			_islands.UpdateIslands(map);
			
			var lastIconsCount = _lastIcons.Count;
			if (lastIconsCount > 0)
			{
				// Icons not found again this pass are removed from their containers, walking
				// backwards, and the list is emptied for the next swap.
				while (lastIconsCount-- > 0)
				{
					var el = _lastIcons[lastIconsCount];
					el.Container.Remove(el.Component);
				}
				_lastIcons.Clear();
			}
			
			// On the first pass the ship is updated once so it is placed without waiting for the
			// next Update.
			if(firstInit)
                _myShipAnimation.Update();
		}

	    public void Update()
		{
			// Update can be the first call after construction or Exit, so it initialises too.
			if (!_inited)
				Init();
		    _myShipAnimation.Update();
			if (_containers.Count != _lastContainersCount)
			{
				_lastContainersCount = _containers.Count;

				_tmpContainersList = _containers.Values.ToArray();
			}

		    // Every component implementing IUpdatable in every container is ticked after the ship.
		    foreach (var c in _tmpContainersList)
            {
                c.GetAllOf(_tmpUpdatable);
                for (var i = 0; i != _tmpUpdatable.Count; ++i)
                    _tmpUpdatable[i].Update();
            }

            // Once the pause after StartAnimateCompanyDestroy elapses the name is cleared and a
            // Redraw runs, so Visit(PveCampaign) passes true to SetCampaignDone for that campaign
            // again.
            if (_animationDestroyFactoryName != null && Time.time - _animationDestroyFactoryStartTime >= AnimationDestroyFactoryPauseBeforeRuined)
            {
                _animationDestroyFactoryName = null;
                Redraw();
            }
	    }

	    /// <summary>
	    /// Destroys all per-cell components, the ship, islands, pools, ghosts and root objects, and
	    /// resets _inited so the next Redraw or Update runs Init again.
	    /// </summary>
	    public void Exit()
	    {
			_inited = false;
			foreach (var c in _containers.Values)
				c.DestroyAll();
			_containers.Clear();
		    _myShipAnimation.Exit();
            _islands.Clear();
            _currentIcons.Clear();
			_iconPoolManager.Clear();
			_factoryGhosts.Clear();
			_effectOpenCell = null;
			if (_rootObjects != null)
			{
				for (int i = 0; i < _rootObjects.Count; i++)
					GameObject.Destroy(_rootObjects[i]);
				_rootObjects = null;
			}
			_lastContainersCount = 0;
		}

		/// <summary>
		/// Checks every point of the quests from TakenPveWithBaseHelper, a different list from the
		/// TakenPve used for the markers in Redraw.
		/// </summary>
		public bool IsExclamationPosition(Vector pos)
		{
			foreach (var quest in QuestsUtils.TakenPveWithBaseHelper())
			{
				var points = quest.Points;
				if (points != null)
					for(int i = 0; i < points.Length; ++i)
						if (points[i] == pos)
							return true;
			}
			return false;
		}

		/// <summary>
		/// Shows or hides the arrow on the last tutorial candidate and returns its cell; a
		/// candidate without an explore or named icon is logged and null is returned.
		/// </summary>
		public Vector? ShowTutorialCellNearShip(bool show = true)
		{
			if (_tutorialCellNearShip.Count > 0)
			{
				var v = _tutorialCellNearShip.Last();
				if (ShowTutorialArrow(v, show))
					return v;

				Debug.LogWarning("[Pve] Undefined TutorialCellNearShip at " + v);
			}
			return null;
		}

		/// <summary>
		/// GetContainerAndComponent always yields a container, creating one if needed, so container
		/// is never null here; an explore icon takes precedence over a named icon.
		/// </summary>
		public bool ShowTutorialArrow(Vector pos, bool show)
		{
			Container<IComponent> container;
			var explore = GetContainerAndComponent<PveIconExploreCellComponent>(pos, out container);
			if (explore != null)
			{
				explore.ShowTutorialArrow = show;
				return true;
			}
			var otherIcon = container.Get<PveIconWithName>();
			if (otherIcon != null)
			{
				otherIcon.ShowTutorialArrow = show;
				return true;
			}
			return false;
		}

		public void PlayRevealedEffect(Vector pos)
		{
			// Does nothing until the OpenCell prefab has loaded, and again after Exit.
			if (_effectOpenCell != null)
			{
				var model = _effectOpenCell.GetFromPool();
				if (model != null)
					model.transform.position = ViewPve.CellCenter2View(pos);
			}
		}

		/// <summary>
		/// Records the start time and name for WaitAnimation and Update and places an explosion
		/// instance under the models root.
		/// </summary>
		public void StartAnimateCompanyDestroy(String companyName, Vector3 worldPos)
		{
			_animationDestroyFactoryStartTime = Time.time;
			_animationDestroyFactoryName = companyName;
			_animationDestroyFactoryExplosion = Object.Instantiate(Share.PrefabLinks.PveLinks.FactoryExplosion);
			_animationDestroyFactoryExplosion.transform.SetParent(_modelsParent, false);
			_animationDestroyFactoryExplosion.transform.position = worldPos;
		}

		#region IPveEventContentVisitor + foreach Object

		/// <summary>
		/// Demo mode shows no campaign icons; a finished campaign is only marked on its island and
		/// gets no icon.
		/// </summary>
		public void Visit(PveCampaign campaign)
		{
			if (Share.IsDemo)
				return;

			if (PveScene.IsPveCampaignDone(campaign.Name))
			{
				_islands.SetCampaignDone(_tempPos, _animationDestroyFactoryName != campaign.Name);
				return;
			}

			var islandObject = _islands.FindBuildingForIconAt(_tempPos);
			Container<IComponent> container;
			// An icon already in the container is reused and kept for this pass; otherwise a new
			// one is built from the campaign pool and tracked.
			var model = GetContainerAndComponent<PveIconWithName>(_tempPos, out container);
			if (model == null)
			{
				model = new PveIconWithName(islandObject, ViewPve.CellCenter2View(_tempPos), _iconPoolCampaign.GetPooledObject());
				AddNewIcon(container, model);
			}
			else
				model.UpdateModel(islandObject);
			model.UpdateParam(IsExclamationPosition(_tempPos), campaign.Name, _doStartCampaign);
		}

		/// <summary>
		/// Mines have no visual here; they are only logged.
		/// </summary>
		public void Visit(PveMine mine)
		{
			Debug.LogWarning("PveMine " + mine + " at " + _tempPos);
		}

		public void Visit(PveFight fight)
		{
            // Fights whose first monster is missing from config are logged and skipped, so the
            // cell shows no model.
            if (!Config.Monsters.HasMonster(fight.FirstMonsterId))
            {
                Debug.LogWarning("Unknown monster id=" + fight.FirstMonsterId + " at fight " + fight);
                return;
            }
            var monster = Config.Monsters[fight.FirstMonsterId];
		    var model = AddMonsterModel(_tempPos, monster.Name, _unknownMonsterPrefab);
		    model.CellContent = fight;
		}

		public void Visit(PveTreasure treasure)
		{
			// Remote treasures get a named icon whose click goes to DoPveTreasureRemote; local
			// ones get a model like a monster, named by the total resources.
			if (treasure.Remote) 
			{
				Container<IComponent> container;
				var model = GetContainerAndComponent<PveIconWithName>(_tempPos, out container);
				if (model == null)
				{
					var islandObject = _islands.FindBuildingForIconAt(_tempPos);
					model = new PveIconWithName(islandObject, ViewPve.CellCenter2View(_tempPos), _iconPoolTreasure.GetPooledObject());
					AddNewIcon(container, model);
				}
				model.UpdateParam(false, null, DoPveTreasureRemote);
			}
			else
			{
				var model = AddMonsterModel(_tempPos, Share.PrefabLinks.PveLinks.GetTreasureName(treasure.Resources.Total), _unknownMonsterPrefab);
                model.CellContent = treasure;
			}
		}

		public void Visit(PveWork work)
		{
			if (Share.IsDemo)
				return;

			// Demo mode shows no work icons; otherwise the icon is attached to the cell's building
			// and flagged when the cell is a quest point.
			Container<IComponent> container;
			var islandObject = _islands.FindBuildingForIconAt(_tempPos);
			var model = GetContainerAndComponent<PveIconWorkComponent>(_tempPos, out container);
			if (model == null)
			{
				model = new PveIconWorkComponent(islandObject, ViewPve.CellCenter2View(_tempPos), _iconPoolWork.GetPooledObject(), _tempPos, _doStartWork);
				AddNewIcon(container, model);
			}
			else
				model.UpdateModel(islandObject);
			model.UpdateParam(IsExclamationPosition(_tempPos));
		}

		public void Visit(PveNpc npc)
		{
			if (Share.IsDemo)
				return;

			var islandObject = _islands.FindBuildingForIconAt(_tempPos);
			Container<IComponent> container;
			var model = GetContainerAndComponent<PveIconWithName>(_tempPos, out container);
			if (model == null)
			{
				// A missing building is logged, but the icon is still created with a null target.
				if (islandObject ==null)
				{
					Debug.LogErrorFormat("Undefined static object for npc=\"{0}\" at={1}", npc != null ? npc.Name : "[null]", _tempPos);
				}
				model = new PveIconWithName(islandObject, ViewPve.CellCenter2View(_tempPos), _iconPoolNpc.GetPooledObject());
				AddNewIcon(container, model);
			}
			else
				model.UpdateModel(islandObject);

			var getBonus = IsExclamationPosition(_tempPos);
			model.UpdateParam(getBonus, npc != null ? npc.Name : null, _doStartNpc);
		}

		/// <summary>
		/// Same lookup as Visit(PveFight), but the event is stored as EventContent, which
		/// OnMonsterClick checks after CellContent.
		/// </summary>
		public void Visit(PveFightResult evt)
		{
            if (!Config.Monsters.HasMonster(evt.FirstMonsterId))
            {
                Debug.LogWarning("Unknown monster id=" + evt.FirstMonsterId + " at fight result " + evt);
                return;
            }

            var monster = Config.Monsters[evt.FirstMonsterId];
            var model = AddMonsterModel(_tempPos, monster.Name, _unknownMonsterPrefab);
			model.EventContent = evt;
		}

		public void Visit(PvePickedTreasure evt)
		{
			// Picked treasures get no fallback prefab for a missing asset.
			var model = AddMonsterModel(_tempPos, Share.PrefabLinks.PveLinks.GetTreasureName(evt.Resources.Total));
			model.EventContent = evt;
		}

		/// <summary>
		/// These events have no map visual.
		/// </summary>
		public void Visit(PveWorkComplete evt)
		{
		}

		public void Visit(QuestComplete evt)
		{
		}

		public void Visit(QuestTaken evt)
		{
		}
		
		public void Visit(ArtifactGiven evt)
		{
		}
		
		#endregion

		/// <summary>
		/// True only when the cell has a container that holds at least one component.
		/// </summary>
		public bool Filled(Vector v)
		{
			return _containers.ContainsKey(v) && !_containers[v].IsEmpty;
		}

        /// <summary>
        /// While the ship animates, cells adjacent to the animator's path position are skipped; the
        /// last Init argument is true when the configured explore time is TimeSpan.MaxValue.
        /// </summary>
        private void AddExploreIcon(PveConfig config, Vector explorePos, TimeSpan left)
        {
            if (Share.PveAnimator.InAnimation)
            {
                var d = explorePos - Share.PveAnimator.Map.Path.Position;
                if (d.SMagnitude == 1) // do not explore near position as ship moves
                    return;
            }
            Container<IComponent> container;
            var explore = GetContainerAndComponent<PveIconExploreCellComponent>(explorePos, out container);
            if (explore == null)
            {
                explore = new PveIconExploreCellComponent(explorePos, _iconPoolExploring.GetPooledObject(), _doReveal);
                AddNewIcon(container, explore);
            }

            var c = Map.ConfigMap.GetCell(explorePos);
            var t = c.ExploreTime;
            explore.Init(left, t, IsExclamationPosition(explorePos), t >= TimeSpan.MaxValue);
        }

		/// <summary>
		/// Called by PveMapIslands; re-targets any icon over a model at each given cell to the
		/// building found there now, and ignores cells without a container.
		/// </summary>
		void UpdateIconsAt(Vector[] positions)
		{
			foreach (var v in positions)
			{
				Container<IComponent> container;
				if (_containers.TryGetValue(v, out container))
				{
					var icon = container.Get<PveIconOverModel>();
					if (icon != null)
						icon.UpdateModel(_islands.FindBuildingForIconAt(v));
				}
			}
		}

		/// <summary>
		/// A quest marker is refused on empty cells and work cells; a fight counts only if the
		/// quest starts with SpawnMonsterAction and the mob matches, and any other content counts.
		/// </summary>
		bool CorrectQuestContent(ICellContent content, Quest quest, Vector pos)
		{
			if (content == null)
				return false;

			if (content is PveWork) // not for work
				return false;
			
			var fight = content as PveFight;
			if (fight != null && quest.StartAction is SpawnMonsterAction)
				return PveUtils.IsCorrectQuestMob(quest, fight);

			return true;
		}

		/// <summary>
		/// Adds a quest marker unless the cell already has another UI-joint icon tracked in this
		/// pass; in that case an old marker stays in _lastIcons and is swept at the end of Redraw.
		/// </summary>
		void AddQuestPoint(Vector pos)
		{
			var container = GetContainerOrCreate(pos);
			container.GetAllOf(_tmpUiJoint);
			var needNew = true;
			int i;
			// ReSharper disable once ForCanBeConvertedToForeach
			for (i = 0; i< _tmpUiJoint.Count; i++)
				if (_tmpUiJoint[i] is PveQuestPoint)
					continue;
				else if (IsNewIcon(_tmpUiJoint[i]))
				{
					needNew = false;
					break;
				}

            if (needNew)
			{
			    // The marker follows the cell's building, or failing that its monster model, or
			    // nothing.
			    var target = _islands.FindBuildingForIconAt(pos);
			    if (target == null)
			        target = FindMonsterAt(pos);

				PveQuestPoint model;
				model = GetContainerAndComponent<PveQuestPoint>(pos, out container);
				if (model == null)
				{
					model = new PveQuestPoint(target, ViewPve.CellCenter2View(pos), _iconPoolQuestPoint.GetPooledObject(), _doQuestPoint);
					AddNewIcon(container, model);
				}
				else
					model.UpdateModel(target);
			}

			// Unrevealed quest cells get a highlight. It is added outside the icon lists, so the
			// sweep never removes it; it goes only here once the cell is revealed.
			var highlight = !Map.Revealed(pos);
			var current = container.Get<PveCellHighlighComponent>();
			if (highlight)
			{
				if (current == null)
					container.Add(new PveCellHighlighComponent(pos, Share.PrefabLinks.PveLinks.HighlightCell, _modelsParent));
			}
			else if (current != null)
				container.Remove(current, true);
		}

		/// <summary>
		/// Returns the monster component's model at pos, or null; the ContainsKey check avoids
		/// creating an empty container.
		/// </summary>
		GameObject FindMonsterAt(Vector pos)
		{
			if (_containers.ContainsKey(pos))
			{
				Container<IComponent> container;
				var monster = GetContainerAndComponent<PveMonsterComponent>(pos, out container);
				if (monster != null)
					return monster.Model;
			}
			return null;
		}

		/// <summary>
		/// Reuses or creates the cell's model, sets its fallback prefab, then loads the asset
		/// asynchronously, with model.OnAssetLoaded receiving it.
		/// </summary>
		PveMonsterComponent AddMonsterModel(Vector pos, String prefabName, GameObject undefinedAssetPrefab = null)
		{
			if (prefabName == "a_turtle_hq6") // bug in assets
				prefabName = "a_panzer_hq6";
			
			var model = AddMonsterModel(pos);
			model.UndefinedAssetPrefab = undefinedAssetPrefab;
			Share.PrefabLinks.PveLinks.LoadPrefab(prefabName, model.OnAssetLoaded);
			return model;
		}

		/// <summary>
		/// An existing monster component is reused and kept for this pass; a non-null prefab
		/// replaces the current one.
		/// </summary>
		PveMonsterComponent AddMonsterModel(Vector pos, GameObject prefab = null)
		{
			Container<IComponent> container;
			var model = GetContainerAndComponent<PveMonsterComponent>(pos, out container);
			if (model == null)
			{
                model = new PveMonsterComponent(_tempPos, _modelsParent);
				AddNewIcon(container, model);
			}

			if (prefab != null)
				model.Prefab = prefab;

			return model;
		}

        /// <summary>
        /// Linear scan: true when the component was added or re-found during the current Redraw.
        /// </summary>
        bool IsNewIcon(IComponent iconComponent)
		{
		    foreach (var i in _currentIcons)
		        if (i.Component == iconComponent)
		            return true;

			return false;
		}

        /// <summary>
        /// Every icon placed through here is tracked, so a later Redraw that does not find it again
        /// removes it.
        /// </summary>
        void AddNewIcon(Container<IComponent> container, IComponent iconComponent)
		{
			container.Add(iconComponent);
		    _currentIcons.Add(new OldIcons {Container = container, Component = iconComponent});
		}

		#region init

	    /// <summary>
	    /// Resets pool sizes, creates the warning and ship icons in the off-map container, and
	    /// starts the async loads whose callbacks check _inited.
	    /// </summary>
	    void Init()
        {
            _inited = true;

            _iconPoolShipProgressbar.SetPoolSize(1);
            _iconPoolExploring.SetPoolSize(3);
            _iconPoolCampaign.SetPoolSize(4);
            _iconPoolWork.SetPoolSize(4);
            _iconPoolNpc.SetPoolSize(4);
            _iconPoolQuestPoint.SetPoolSize(2);
            _iconPoolAddResource.SetPoolSize(8);
            _iconPoolDeadUnit.SetPoolSize(6);

			_warningIconComponent = CreateWarning(_iconWarning);
			var shipLevel = Share.City.Buildings.FindByDescripition(Share.ConfigCity.Building[SpecialBuilding.Ship]);
			// Ship level 1 is used when the ship building is not found.
			ReCreateMyShip(shipLevel != null ? shipLevel.Level : 1);


			Share.PrefabLinks.PveLinks.LoadPrefab(ResourcesAngarPrefab, OnRootObjectLoaded);
			Share.PrefabLinks.PveLinks.LoadPrefab(ResourcesOpenCellPrefab, OnEffectLoaded);
		}

		void OnEffectLoaded(String prefabname, Object prefab)
		{
			// Loads that complete after Exit are ignored.
			if (!_inited)
				return;

			if (prefab == null)
			{
				Debug.LogWarning("Error load PVE effect: " + prefabname);
				return;
			}

			if (prefabname == ResourcesOpenCellPrefab)
				_effectOpenCell = Share.Pools.PvePool.CreatePool(prefab as GameObject, 3);
		}

		/// <summary>
		/// Each loaded root prefab is instantiated under the models root and kept so Exit can
		/// destroy it.
		/// </summary>
		void OnRootObjectLoaded(String prefabName, Object prefab)
		{
			if (!_inited)
				return;

			if (prefab == null)
			{
				Debug.LogWarning("Error load PVE root-object: " + prefabName);
				return;
			}
			var go = Object.Instantiate(prefab) as GameObject;
			if (go != null)
			{
				go.transform.SetParent(_modelsParent, false);
				if (_rootObjects == null)
					_rootObjects = new List<GameObject>(4);
				_rootObjects.Add(go);
			}
		}

		/// <summary>
		/// Looks up a component in the cell's container, creating the container if needed; a hit is
		/// moved from _lastIcons to _currentIcons so the end-of-Redraw sweep keeps it.
		/// </summary>
		TComponent GetContainerAndComponent<TComponent>(Vector pos, out Container<IComponent> container) where TComponent : class
		{
			container = GetContainerOrCreate(pos);
			var c = container.Get<TComponent>();
			if (c != null)
			{
			    for (int i = 0; i < _lastIcons.Count; i++)
			    {
			        var element = _lastIcons[i];
                    if (element.Component == c)
                    {
                        _currentIcons.Add(element);
                        _lastIcons.RemoveAt(i);
                        break;
                    }
			    }
			}
			return c;
		}
		
		/// <summary>
		/// New containers start with capacity 2 and stay in the dictionary until Exit.
		/// </summary>
		Container<IComponent> GetContainerOrCreate(Vector pos)
		{
			Container<IComponent> container;
			if (!_containers.TryGetValue(pos, out container))
			{
				container = new Container<IComponent>(2);
				_containers.Add(pos, container);
			}
			return container;
		}

		#endregion

		#region actions

		/// <summary>
		/// Checked in order: a fight or treasure as cell content, then a picked treasure or fight
		/// result as event content; a remote treasure acts as a plain cell click.
		/// </summary>
		void OnMonsterClick(PveMonsterComponent model)
		{
		    if (model.CellContent is PveFight)
            {
                _doMonsterClick(((PveFight) model.CellContent).FirstMonsterId, model.Position);
            }
            else if (model.CellContent is PveTreasure)
            {
                var t = (PveTreasure) model.CellContent;
                if (t.Remote)
                    _doCellClick(model.Position);
                else
                    _doTreasureClick(t.Resources, model.Position);
            }
            else if (model.EventContent is PvePickedTreasure)
                _doTreasureClick(((PvePickedTreasure) model.EventContent).Resources, model.Position);
            else if (model.EventContent is PveFightResult)
                _doMonsterClick(((PveFightResult) model.EventContent).FirstMonsterId, model.Position);
            else
                Debug.LogError("Wrong PveMonsterComponent at " + model.Position + " CellContent=" + model.CellContent + " EventContent=" + model.EventContent);
		}

		/// <summary>
		/// A named icon takes precedence, then a work icon, then a quest marker; with none of them
		/// the click goes to the cell-click callback.
		/// </summary>
		bool OnIslandClick(Vector pos)
		{
			var container = GetContainerOrCreate(pos);
			var icon = container.Get<PveIconWithName>();
			if (icon != null)
			{
				icon.OnClickButton();
				return true;
			}

			var work = container.Get<PveIconWorkComponent>();
			if (work != null)
			{
				work.OnClickButtonStart();
				return true;
			}

			var questPoint = container.Get<PveQuestPoint>();
			if (questPoint != null)
			{
				questPoint.OnButtonClick();
				return true;
			}

			return _doCellClick(pos);
		}

		/// <summary>
		/// Converts the icon's world position back to a map cell and treats it as a cell click.
		/// </summary>
		void DoPveTreasureRemote(String name, Vector3 worldposition)
		{
			_doCellClick(ViewPve.View2Model(worldposition));
		}

		/// <summary>
		/// Rebuilds the ship model at the given level and points the progress icon, kept in the
		/// off-map container, at the new model.
		/// </summary>
		void ReCreateMyShip(int level)
		{
		    _myShipAnimation.RecreateShip(level);

			var container = GetContainerOrCreate(NegativePos);
			var todo = container.Get<PveIconShipProgressComponent>();
			if (todo == null)
			{
                todo = new PveIconShipProgressComponent(_myShipAnimation.ShipModel, _iconPoolShipProgressbar.GetPooledObject(), _doUnloadHold);
				container.Add(todo);
			}
			else
                todo.SetShip(_myShipAnimation.ShipModel);
		}

		/// <summary>
		/// Only one warning component lives in the off-map container; an existing one is returned
		/// instead of a new one.
		/// </summary>
		PveWarningComponent CreateWarning(PoolManager.PoolOne iconWarning)
		{
			var container = GetContainerOrCreate(NegativePos);
			var todo = container.Get<PveWarningComponent>();
			if (todo == null)
			{
				todo = new PveWarningComponent(iconWarning);
				container.Add(todo);
			}
			return todo;
		}

		#endregion


        public PveMapIsland GetNextDemoIsland()
        {
            return _islands.GetNextDemoIsland();
        }
        public delegate Container<IComponent> GetModelContainer(Vector pos);
		public delegate void ResourceCollectEffect(ResourceId resourceId, int count, Vector position);
        public delegate void DeadUnitEffect(int unitId, int level, int count, Vector position);

        /// <summary>
        /// Pairs an icon with the container it was added to, so the sweep can remove it without a
        /// lookup.
        /// </summary>
        private class OldIcons
        {
            public Container<IComponent> Container;
            public IComponent Component;
        }
    }
}
