/*
 * Plays the PVE map ship's movement and fight scenes one frame at a time, using the animator's
 * queue of steps and events. Its owner calls Update each frame, which advances the MainLoop
 * iterator. MainLoop yields either null, to wait one frame, or a BattleLoop iterator, which Update
 * runs to completion before resuming MainLoop. MainLoop moves the ship step by step and waits for
 * the ship's done callback. It also replays events found at the ship's position through the
 * visitor methods, which read the shared _eventPosition. Update does nothing until RecreateShip
 * has set _myShip.
 */
using System;
using System.Collections;
using UnityEngine;
using Common.Geometry;
using BelriNex.Model;
using BelriNex.Model.Config;
using BelriNex.Model.Pve;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using BelriNex.Unity.Game.Audio;
using BelriNex.Unity.Game.Components.Pve;
using Unity.Localization;
using Unity.Utils;

namespace BelriNex.Unity.Game.Ui.Pve
{
	public class PveShipAnimationController2 : IPveEventContentVisitor
	{
		#region Statics

		private const float StartPause = 1f;
		private const float FightMinAnimationDuration = 4f;
		private const float StartFightDuration = 0.5f;
		private const float ExitFightDuration = 0.5f;

		#endregion

		#region Constructor

		public PveShipAnimationController2(Transform parent, PveObjectsAndIcons.GetModelContainer getModelContainer,
			PveObjectsAndIcons.ResourceCollectEffect resourceCollectEffect,
			PveObjectsAndIcons.DeadUnitEffect deadUnitEffect)
		{
			_parent = parent;
			_getModelContainer = getModelContainer;
			_resourceCollectEffect = resourceCollectEffect;
			_deadUnitEffect = deadUnitEffect;
		}

		#endregion

		#region Fields

		private readonly PveObjectsAndIcons.GetModelContainer _getModelContainer;
		private readonly PveObjectsAndIcons.ResourceCollectEffect _resourceCollectEffect;
		private readonly PveObjectsAndIcons.DeadUnitEffect _deadUnitEffect;
		private readonly Transform _parent;

		private int _shipLevel;
		private PveShipAnimation2 _myShip;
		private GameObject _shipFightModel;
		private PveMonsterComponent _fightComponent;
		/// <summary>
		/// Monster kept after a lost fight. MainLoop calls AnimateScale(false, ...) on it when the
		/// ship moves to a new position or the loop restarts, then clears it.
		/// </summary>
		private PveMonsterComponent _monsterComponentLater;

		/// <summary>
		/// Set by the ship's callback, which RecreateShip wires up, and cleared before each MoveTo,
		/// so MainLoop can wait for the current step to finish.
		/// </summary>
		private bool _shipAnimationDone;

		private IEnumerator _mainLoop;
		/// <summary>
		/// Iterator yielded by the main loop (a BattleLoop); while it is set, Update advances it
		/// instead of the main loop.
		/// </summary>
		private IEnumerator _subLoop;

		/// <summary>
		/// Absolute Time.time deadline for the waits in MainLoop and BattleLoop; Update pushes it
		/// forward by each paused frame's delta, so a pause does not use up the wait.
		/// </summary>
		private float _waitTime;
		/// <summary>
		/// This field has two uses. MainLoop sets it to 1 as a flag that ClickToNothing can zero
		/// during the approach, and BattleLoop overwrites it with the absolute end time of the
		/// minimum fight display.
		/// </summary>
		private float _waitBattleTime;
		/// <summary>
		/// Frames still to skip; it stays at 5 while the animator is paused, so the loops resume
		/// only after five unpaused frames.
		/// </summary>
		private int _pauseFrames;

		private Vector _eventPosition;

		#endregion

		#region Properties

		public PveMap Map
		{
			get { return Share.Client.User.Pve.Map; }
		}

		public BelriNex.Client.Net.PveService Service
		{
			get { return Share.Client.Pve; }
		}

		public GameObject ShipModel { get; private set; }

		public bool MoveToBase
		{
			get { return _myShip != null && _myShip.MoveToBase; }
		}

		bool IsShipInBattleNow
		{
			get
			{
				return Map.Path.Status == PveStatus.Fight
					&& Map.Path.Position == Share.PveAnimator.GetPosition();
			}
		}

		#endregion

		#region Public

		/// <summary>
		/// Destroys both ship instances and builds one for the level. Resetting the loops leaves
		/// _mainLoop null, so the next Update starts MainLoop again from the seen position.
		/// </summary>
		public void RecreateShip(int level)
		{
			_shipLevel = level;

			if (ShipModel != null)
				GameObject.Destroy(ShipModel);

			if (_shipFightModel != null)
				GameObject.Destroy(_shipFightModel);

			ShipModel = GameObject.Instantiate(Share.PrefabLinks.PveLinks.GetShip(_shipLevel));
			ShipModel.transform.SetParent(_parent, false);

			_myShip = ShipModel.GetComponent<PveShipAnimation2>();
			_myShip.OnAnimationDoneAction = OnAnimationDone;
			_myShip.Init(Map.Path.HqPosition);

			ResetMainLoop();
		}

		public void OnAnimationDone()
		{
			_shipAnimationDone = true;
		}

		public void RestartAnimation()
		{
			Debug.Log("Restart animation");
			Service.SetSeenPath(new SeenPath());
			RestartMainLoop();
		}

		public void ClickToNothing()
		{
			_waitBattleTime = 0f;
		}

		public void Update()
		{
			if (_myShip == null)
				return;

			if (_mainLoop == null)
				RestartMainLoop();

			if (Share.PveAnimator.PauseAnimation)
				_pauseFrames = 5;

			if (_pauseFrames > 0)
			{
				_pauseFrames--;
				_waitTime += Time.deltaTime;
				return;
			}

			// A finished sub-iterator is disposed and dropped, and control falls through to
			// advance the main loop in the same frame.
			if (_subLoop != null)
			{
				if (_subLoop.MoveNext())
					return;
				var disposable = _subLoop as IDisposable;
				if (disposable != null)
					disposable.Dispose();
				_subLoop = null;
			}

			// A yielded IEnumerator becomes the sub-loop. MainLoop's for loop never finishes on
			// its own, so it ends only through its timeout yield break, after which it is rebuilt
			// here.
			if (_mainLoop != null && _mainLoop.MoveNext())
				_subLoop = _mainLoop.Current as IEnumerator;
			else
				RestartMainLoop();

			_myShip.NextStep();
		}

		public void Exit()
		{
			ResetMainLoop();
			if (ShipModel != null)
			{
				GameObject.Destroy(ShipModel);
				ShipModel = null;
			}
			if (_shipFightModel != null)
			{
				GameObject.Destroy(_shipFightModel);
				_shipFightModel = null;
			}
		}

		private void ResetMainLoop()
		{
			if (_subLoop != null)
			{
				var disposable = _subLoop as IDisposable;
				if (disposable != null)
					disposable.Dispose();
				_subLoop = null;
			}
			if (_mainLoop != null)
			{
				var disposable = _mainLoop as IDisposable;
				if (disposable != null)
					disposable.Dispose();
				_mainLoop = null;
			}
		}

		/// <summary>
		/// The first MoveNext runs MainLoop's setup (cleanup and placing the ship) right away, up
		/// to its first yield.
		/// </summary>
		private void RestartMainLoop()
		{
			ResetMainLoop();
			_mainLoop = MainLoop().GetEnumerator();
			_mainLoop.MoveNext();
		}

		#endregion

		#region Private

		/// <summary>
		/// Leftovers of an interrupted fight are snapped to their end state with zero durations
		/// before the ship is placed at the last seen step.
		/// </summary>
		private IEnumerable MainLoop()
		{
			if (_fightComponent != null)
			{
				_fightComponent.AnimateFightDone(0);
				_fightComponent = null;
			}
			if (_monsterComponentLater != null)
			{
				_monsterComponentLater.AnimateScale(false, 0, 0);
				_monsterComponentLater = null;
			}

			bool fastBattle = false;

			Vector pos;
			Rotation rot;
			bool endAnimation, fullSpeed;
			Share.PveAnimator.GetShipTransform(Map.Path.Seen, out pos, out rot, out endAnimation, out fullSpeed);
			_myShip.Reset(pos, rot);
			if (GetMonsterComponentAt(pos) != null)
				_myShip.AnimateVisible(false, 0f, 0f);

			// At start wait 1 second
			yield return null;
			_myShip.AnimateVisible(true, 0f, 0f);
			// The one-second start pause is skipped when there are new events to replay or a fight
			// is under way at the ship's position.
			if (!Share.PveAnimator.HasNewEvents() && !IsShipInBattleNow)
			{
				SetWaitTimer(StartPause);
				while (Time.time < _waitTime)
					yield return null;
			}

			for (;;)
			{
				var path = Map.Path;

				// Find all non PveFightResult events
				int eventIndex;
				// Handles every event at the ship's position before moving on. Fight results run
				// as a BattleLoop sub-iterator, which marks its own event done at the end; other
				// events are marked done before the visitor runs and take one frame each.
				while ((eventIndex = Share.PveAnimator.GetNextEventIndexAtShipPosition()) >= 0)
				{
					var pveEvent = path.Events[eventIndex];
					_eventPosition = pveEvent.Position;

					var content = pveEvent.Content;
					if (content is PveFightResult)
					{
						yield return BattleLoop(_eventPosition,
							((PveFightResult) content).FirstMonsterId,
							eventIndex, fastBattle)
							.GetEnumerator();
					}
					else
					{
						Share.PveAnimator.MarkEventAsDone(eventIndex);
						content.Accept(this);
						yield return null;
					}
				}

				if (IsShipInBattleNow) // activate (fast) fight animation
				{
					// A zero id means there is no fight to show. Without an event index,
					// BattleLoop searches for the fight result at pos.
					var monsterId = Share.PveAnimator.InFight(path.Seen);
					if (monsterId != 0)
						yield return BattleLoop(pos, monsterId).GetEnumerator();
				}
				else
				{
					fastBattle = false;

					// Get next animation position
					if (Share.PveAnimator.InAnimation)
					{
						var seen = Share.PveAnimator.GetNextAnimationStep();
						Share.PveAnimator.GetShipTransform(seen, out pos, out rot, out endAnimation, out fullSpeed);
						var gotoNewPosition = pos != _myShip.Position;
						
						_shipAnimationDone = false;
						_myShip.MoveTo(pos, rot, endAnimation, fullSpeed);

						bool gotoBattle = false;
						if (gotoNewPosition)
						{
							if (_monsterComponentLater != null)
							{
								_monsterComponentLater.AnimateScale(false, StartFightDuration, 1.5f);
								_monsterComponentLater = null;
							}

							var monsterId = Share.PveAnimator.InFight(seen);
							if (monsterId >= 0)
							{
								_myShip.AnimateVisible(false, StartFightDuration, StartFightDuration);
								StartFightAnim(pos, StartFightDuration, StartFightDuration);
								gotoBattle = true;
								// Here 1 is a flag, not a time. If ClickToNothing zeroes it before
								// the move finishes, fastBattle is set and this fight's BattleLoop
								// waits 0.001 s instead of 4 s.
								_waitBattleTime = 1f; // delay for start animation
							}
							else if (Share.PveAnimator.FindEventAt<PvePickedTreasure>(pos) >= 0)
								HideModelAt(pos, StartFightDuration, StartFightDuration + 0.1f);
						}

						SetWaitTimer(10f);
						while (!_shipAnimationDone && Time.time <= _waitTime)
							yield return null;
						// skip animation for monster kill
						if (gotoBattle && _waitBattleTime <= 0f)
							fastBattle = true;

						// The step is committed to the animator even on timeout. After a timeout
						// MainLoop ends, and Update rebuilds it.
						Share.PveAnimator.MoveTo(seen);
						if (Time.time > _waitTime)
						{
							Debug.LogWarning("[PVE] Break animation time");
							yield break;
						}
					}
					else
					{
						// The replay is finished: leftover events are cleared, a sailing path
						// already partly seen is reset on the service, and the ship is snapped or
						// turned to the seen transform every frame.
						if (path.Events.Count > 0)
							Share.PveAnimator.ClearEvents();

						if (path.Status == PveStatus.Sail && path.Points.Count > 0 && path.Seen.GetPointIndex() > 0)
							Service.ResetPath(true);
						
						Share.PveAnimator.GetShipTransform(path.Seen, out pos, out rot, out endAnimation,
							out fullSpeed);
						
						if (_myShip.Position != pos)
							_myShip.Reset(pos, rot);
						else
							_myShip.RotateTo(rot);

						yield return null;
					}
				}
			}
		}

		private void SetWaitTimer(float deltaTime)
		{
			_waitTime = Time.time + deltaTime;
		}

		IEnumerable BattleLoop(Vector pos, int monsterId, int eventIndex = -1, bool fastBattle = false)
		{
			// Absolute end of the minimum fight display: now + 4 s, or now + 0.001 s for a fast
			// battle.
			_waitBattleTime = Time.time + (fastBattle ? 0.001f : FightMinAnimationDuration);

			// start fight animation
			Debug.LogFormat(
				"[PVE] StartFightAnimation: monsterId={0} at pos={1} seen={2}", 
				monsterId, 
				pos, 
				Map.Path.Seen);
			// The fight scene starts with no transition. If MainLoop already started it during the
			// approach, StartFightAnim runs again on the component at pos.
			StartFightAnim(pos, 0f, 0f);
			_myShip.AnimateVisible(false, 0f, 0f);

			// wait for animation
			if (IsShipInBattleNow)
			{
				while (Map.Path.Status == PveStatus.Fight || Time.time < _waitBattleTime)
					yield return null;
			}
			else
			{
				while (Time.time < _waitBattleTime)
					yield return null;
			}

			// close fight animation
			PveFightResult? fightResult = null;
			// playerWon stays true when no result is found, so the loss branches below, which read
			// fightResult.Value, run only when a result exists.
			bool playerWon = true;
			// An index passed in from MainLoop is used as given; a missing or out-of-range index
			// is looked up from a PveFightResult event at pos.
			if (eventIndex < 0 || eventIndex >= Map.Path.Events.Count)
				eventIndex = Share.PveAnimator.FindEventAt<PveFightResult>(pos);
			
			if (eventIndex >= 0)
			{
				fightResult = (PveFightResult) Map.Path.Events[eventIndex].Content;
				playerWon = fightResult.Value.Win;
				PlayPickedResources(pos, fightResult.Value.Reward);
				PlayLostUnitsEffect(pos, fightResult.Value.LostUnits, fightResult.Value.LostClanUnits);
			}
			else
				Debug.LogWarning("[PVE] Undefined PveFightResult at " + pos);

			if (_fightComponent != null)
			{
				_fightComponent.AnimateFightDone(StartFightDuration);
				float removeDelay = StartFightDuration;
				// After a win the monster is scaled once the 0.5 s fight-done transition ends, or
				// at once if ShowDeath returns true. After a loss it is kept for MainLoop to
				// handle later.
				if (playerWon)
				{
					if (_fightComponent.ShowDeath())
						removeDelay = 0f;
				}
				else
					_monsterComponentLater = _fightComponent; 
				_fightComponent.AnimateScale(true, removeDelay, 0f);
				_fightComponent = null;
			}
			else
				Debug.LogError("[PVE] ShipAnimation. _fightComponent is null");

			_myShip.AnimateVisible(true, StartFightDuration * 0.5f, StartFightDuration * 0.5f);

			// A loss adds a 1.9 s wait before the event is marked done.
			if (!playerWon)
			{
				SetWaitTimer(1.9f);
				while (Time.time < _waitTime)
					yield return null;
			}

			Debug.Log(
				"[PVE] DoneFightAnimation: playerWon=" +
				playerWon +
				" MarkEventAsDone and show result");

			AudioSoundExt.Play(playerWon ? AudioSounds.PveWinMonster : AudioSounds.PveLooseMonster);
			Share.PveAnimator.MarkEventAsDone(eventIndex);

			// Sets _eventPosition because the visitor reads it; Visit(PveFightResult) then shows
			// the loss result screen.
			if (!playerWon)
			{
				_eventPosition = pos;
				fightResult.Value.Accept(this);
				yield return null;
			}

			Debug.Log("[PVE] CloseFightAnimation: goto next action");
		}

		/// <summary>
		/// A second ship instance, created once and inactive, is handed to monster components for
		/// fight scenes. Unity's overloaded null check makes an instance destroyed by RecreateShip
		/// get rebuilt here.
		/// </summary>
		private GameObject GetShipFightModel()
		{
			if (_shipFightModel != null)
				return _shipFightModel;

			_shipFightModel = GameObject.Instantiate(Share.PrefabLinks.PveLinks.GetShip(_shipLevel));
			_shipFightModel.transform.SetParent(_parent, false);
			_shipFightModel.SetActive(false);
			return _shipFightModel;
		}

		private void StartFightAnim(Vector pos, float duration, float pause)
		{
			_fightComponent = GetMonsterComponentAt(pos);
			if (_fightComponent == null)
			{
				Debug.LogError("[PVE] Undefined PveMonsterComponent at " + pos);
				return;
			}
			_fightComponent.AnimateFightStart(GetShipFightModel(), duration, pause);
		}

		private PveMonsterComponent GetMonsterComponentAt(Vector pos)
		{
			var componentList = _getModelContainer(pos);
			return componentList.Get<PveMonsterComponent>();
		}

		private void HideModelAt(Vector pos, float duration, float pause)
		{
			var componentList = _getModelContainer(pos);
			var monster = componentList.Get<PveMonsterComponent>();
			if (monster != null)
				monster.AnimateScale(true, duration, pause);
		}

		#endregion

		#region IPveEventContentVisitor impl

		public void Visit(PveFightResult evt)
		{
			StatisticUtils.PveFightResult(_eventPosition, evt);
			if (!evt.Win)
				Share.PrimaryScenes.PveScene.ShowPveFightResult(_eventPosition, evt);
		}

		public void Visit(PvePickedTreasure evt)
		{
			HideModelAt(_eventPosition, 0f, 0f);
			PlayPickedResources(_eventPosition, evt.Resources);
		}

		public void Visit(PveWorkComplete evt)
		{
			PlayPickedResources(_eventPosition, evt.Resources);
		}

		public void Visit(QuestComplete evt)
		{
			var quest = Share.ConfigCity.Quest[evt.Quest];
			if (quest != null && quest.IsPve())
			{
				Share.PrimaryScenes.ShowDialog(QuestEventType.Complete, evt.Quest);
				var scene = Share.PrimaryScenes.PveScene;
				scene.UpdateQuests();
				if (QuestsUtils.InTutorial())
					scene.HideAllTipsLayers();
			}
		}

		public void Visit(QuestTaken evt)
		{
			var quest = Share.ConfigCity.Quest[evt.Quest];
			if (quest != null && quest.IsPve())
			{
				Share.PrimaryScenes.ShowDialog(QuestEventType.Taken, evt.Quest);
				Share.PrimaryScenes.PveScene.UpdateQuests();
				var center = QuestsUtils.Center(quest);
				if (center != null)
					Share.PrimaryScenes.PveScene.MoveCamera(center.Value);
			}
		}

		public void Visit(ArtifactGiven evt)
		{
			Share.PrimaryScenes.ShowArtifactScene();
		}

		/// <summary>
		/// Each resource with a positive amount gets its own collect effect; zero or negative
		/// amounts are skipped.
		/// </summary>
		private void PlayPickedResources(Vector position, BelriNex.Model.Types.Resources res)
		{
			if (res.Gems > 0)
				_resourceCollectEffect(ResourceId.Gems, (int) res.Gems, position);
			if (res.Gold > 0)
				_resourceCollectEffect(ResourceId.Gold, (int) res.Gold, position);
			if (res.Steam > 0)
				_resourceCollectEffect(ResourceId.Steam, (int) res.Steam, position);
		}

		private void PlayLostUnitsEffect(Vector pos, Weapon[] lostUnits, Weapon[] lostClanUnits)
		{
			if (lostUnits != null)
			{
				foreach (var weapon in lostUnits)
					_deadUnitEffect(weapon.DescriptionId, weapon.Level, weapon.Count, pos);
			}
			if (lostClanUnits != null)
			{
				foreach (var weapon in lostClanUnits)
					_deadUnitEffect(weapon.DescriptionId, weapon.Level, weapon.Count, pos);
			}
		}

		#endregion
	}
}
