/*
 * Drives a production window for one unit- or spell-producing building: it lists the producible
 * weapons, shows the building's queue and timers, and turns press-and-hold gestures into
 * production and dequeue requests to the city client. A press only tests counts and keeps the
 * pending amount in a single virtual item, and the release commits the largest accepted count.
 * SyncVirtualQueue rebuilds a local copy of the building queue with that pending item applied, and
 * OnSomethingUpdated redraws the list, texts and queue panels from it. Set must run before any
 * refresh, because every handler reads the building, the virtual queue and the ordered-count
 * dictionary that Set stores.
 */
using System;
using System.Collections.Generic;
using Common.Nexus;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using BelriNex.Unity.Game.Common;
using TMPro;
using Unity.Localization;
using Unity.Utils;
using Unity.Utils.Animations;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui.Home
{
	/// <summary>
	/// Unity component whose public fields are scene references wired in the editor, while the
	/// private fields hold the state of one open window.
	/// </summary>
	public class ProducerViewScript : MonoBehaviour
	{		
		public Transform ProductionList;
		public Image BigImage;
		public UnitRenderRawImage BigImageModel;
		public TextMeshProUGUI Count;
		public PressAndHoldButton BigMinus;
		public GameObject NoProduction;
		public TextMeshProUGUI NoProductionText;

		public GameObject ButtonBlock;
		public GameObject TotalTimeLabel;
		public Transform Queue;
		public TextMeshProUGUI QueueTxt;

		public CountDownTimerScript TotalTime;
		public CountDownTimerScript CurrentTime;
		public GameObject ProgressBar;
		
		public GameObject Stopped;
		public GameObject StoppedUnit;
		public GameObject StoppedSpell;		
		public TextMeshProUGUI TotalUnits;

		public CostButton NowButton;
			
		public GameObject TutorialClose;
		public GameObject TutorialFinishNow;
		public GameObject TutorialProduce;
		
		/// <summary>
		/// Building being shown, supplied by Set and read by almost every method.
		/// </summary>
		ProducerBuilding _bld;
		Action<WeaponType, int> _onInfo;
		
		/// <summary>
		/// Virtual-queue length recorded at a successful dequeue press, so OnSomethingUpdated can
		/// tell when the real queue shrank under a pending dequeue.
		/// </summary>
		int _queueLengthOnDequeue;
		
		/// <summary>
		/// Local copy of the building queue with the pending virtual item applied; it is created
		/// once and refilled from the current building by SyncVirtualQueue.
		/// </summary>
		private ProductionQueue _virtualQueue;
		/// <summary>
		/// Pending gesture: a positive Count is units to produce and Description is then a weapon
		/// id, while a negative Count is units to remove and Description is then a queue index.
		/// </summary>
		private QueuedProduction _virtualItem;		
		
		/// <summary>
		/// Tap counters reported only in the tutorial close statistics.
		/// </summary>
		int _taps;
		int _maxTap;
		
		/// <summary>
		/// Last values written to the queue and total labels; -1 forces the next
		/// InitTextsAndButtons to rewrite them.
		/// </summary>
		int _prevUsed = -1;
		int _prevLength = -1;
		int _prevTotal = -1;
		int _prevTotalMax = -1;
		
		bool _immediate;
		
		/// <summary>
		/// Set when the first unit of a hold has already been committed, so later counts from the
		/// same hold are reduced by one.
		/// </summary>
		bool	_firstGone;
		/// <summary>
		/// Caller-owned dictionary of net committed amounts per weapon, increased on production and
		/// decreased on dequeue.
		/// </summary>
		Dictionary<IWeaponDescription, int> _ordered;
		
		int _forceTutorialProduce;
		
		/// <summary>
		/// Non-zero values drive tutorial arrows outside the tutorial: 2 shows the produce arrow,
		/// and any positive value allows the finish-now arrow; the arrows are refreshed only when
		/// the value changes.
		/// </summary>
		public int ForceTutorialProduce
		{
			get { return _forceTutorialProduce; }
			set
			{
				if (_forceTutorialProduce != value)
				{
					_forceTutorialProduce = value;
					UpdateTutorialProduce();
					UpdateTutorialFinishNow();
				}
			}
		}

		/// <summary>
		/// Requested by OnUnitPressed when a forced tutorial is blocked and the finish-now arrow is
		/// visible, and consumed once by UpdateTutorialFinishNow.
		/// </summary>
		bool _speedUpTutorialFinishNow = false;
		
		/// <summary>
		/// Binds the window to a building and resets all gesture and label caches before the first
		/// refresh; it also clears the caller's dictionary, so counts accumulate per opening.
		/// </summary>
		public void Set(ProducerBuilding bld, Action<WeaponType, int> onInfo, Dictionary<IWeaponDescription, int> ordered)
		{
			_bld = bld;
			_onInfo = onInfo;
			_ordered = ordered;

			_taps = 0;
			_maxTap = 0;
			
			_immediate = false;
			
			_firstGone = false;
			
			_prevUsed = -1;
			_prevLength = -1;
			_prevTotal = -1;
			
			// The queue object is kept across calls with other buildings, which is safe only
			// because SyncVirtualQueue recopies from _bld on every refresh.
			if (_virtualQueue == null)
			{
				_virtualQueue = new ProductionQueue(bld);
			}
			
			_virtualItem = new QueuedProduction();
			_ordered.Clear();
			
			InitProductionList();
			OnSomethingUpdated();

			if (QuestsUtils.InTutorial())
			{
				Share.Statistic.SendEvent("1st_wnd_make_open", true);
				Share.Statistic.SendRepeatingEvent("wnd_make_open", null, true, true);
			}
		}
		

		public void AnimtingTotalTime(float duration)
		{
			TotalTime.AnimatingChange(duration);
		}
		

		/// <summary>
		/// Fills the list with a pooled panel per weapon of this building's type whose producer id
		/// matches the building, indexing each panel by weapon id for later lookups.
		/// </summary>
		void InitProductionList()
		{
			ClearProductionList();

			IEnumerable<IWeaponDescription> descriptions = null;
			if (_bld.ProduceType == WeaponType.Unit)
			{
				Config config = Share.ConfigCity;
				descriptions = config.Unit.Descriptions;
			}
			else if (_bld.ProduceType == WeaponType.Spell)
			{
				descriptions = Share.ConfigCity.Spell.Descriptions;
			}
			foreach (IWeaponDescription unit in descriptions)
			{
				if (unit.Type != _bld.ProduceType) continue;
				if (unit.Producer != _bld.DescriptionId) continue;

				GameObject unitPanel = PoolUtils.GetFromUiPool(Share.PrefabLinks.UiLinks.UnitProductionPanelPrefab);
				WeaponPanelScript panelScript = unitPanel.GetComponent<WeaponPanelScript>();
				int currentLevel = ShareUtils.GetCurrentUpgradeLevel(unit);
				panelScript.Set(unit.Type, unit.Id, currentLevel, currentLevel > 1).SetIndex(unit.Id);

				// Locked weapons get no press-and-hold or cost here; UpdateProductionList later
				// marks them disabled.
				if (unit.ProducerLevel <= _bld.Level)
				{
					// The tutorial adds a 400 ms hold delay, and info buttons are omitted there.
					panelScript.EnablePressAndHold(OnUnitPressed, OnUnitReleased, QuestsUtils.InTutorial() ? TimeSpan.FromMilliseconds(400) : TimeSpan.Zero, QuestsUtils.InTutorial());
					Cost bnc = unit.WeaponLevel(currentLevel).Cost;								
					panelScript.SetCost(bnc);
				}
				
				if (!QuestsUtils.InTutorial())
				{
					panelScript.EnableInfo(OnWeaponInfo);
				}
				
				unitPanel.transform.SetParent(ProductionList, false);				
			}
		}


		/// <summary>
		/// Refreshes every list panel from the virtual queue, so counts include the pending item
		/// before the server has it.
		/// </summary>
		void UpdateProductionList()
		{
			for (int i = 0, lim = ProductionList.transform.childCount; i < lim; ++i)
			{
				WeaponPanelScript wp = ProductionList.transform.GetChild(i).GetComponent<WeaponPanelScript>();
				IWeaponDescription wd =  Share.ConfigCity.GetWeaponDescription(_bld.ProduceType, wp.Index);
				
				if (wd.ProducerLevel > _bld.Level)
				{					
					wp.SetDisabled().SetNeedProducer(_bld.ProduceType, wd.ProducerLevel);
					wp.EnableButton(index => MessageBoxLayer.Warning(NeedLevelText(wd.ProducerLevel)));
				}
				else
				{
					wp.SetCount(_virtualQueue.CountInQueue(wd.Id), false);
					
					if (wd.LearnedLevel() > 1)
					{
						wp.SetLevel(wd.LearnedLevel());
					}

					// A panel is inactive when the building can make none of that weapon or the
					// tutorial cap is reached; otherwise affordability decides between Active and
					// HighPrice.
					if (_bld.MaxProduce(wp.Index) == 0 || TutorialLimit())
					{
						wp.SetState(ForceTutorialProduce > 0 ? WeaponPanelState.InactiveFake : WeaponPanelState.Inactive);					
					}
					else
					{
						bool cEnough = wp.Cost.DoCheckEnough();
						wp.SetState(cEnough ? WeaponPanelState.Active : WeaponPanelState.HighPrice);
					}
				}
			}
		}

		/// <summary>
		/// Reflects panel states from the last UpdateProductionList, not a fresh check.
		/// </summary>
		public bool CanProduceAny()
		{
			for (int i = 0, lim = ProductionList.transform.childCount; i < lim; ++i)
			{
				WeaponPanelScript wp = ProductionList.transform.GetChild(i).GetComponent<WeaponPanelScript>();
				if (wp.State == WeaponPanelState.Active)
				{
					return true;
				}
			}

			return false;
		}

		string NeedLevelText(int producerLevel)
		{
			return _bld.ProduceType == WeaponType.Spell ? 
				LangUtils.Lang("Barrack.Spells.NeedLevelMessage", producerLevel) :
				LangUtils.Lang("Barrack.Units.NeedLevelMessage", producerLevel);
		}


		/// <summary>
		/// Reports whether tutorial rules cap further orders, which makes press and release
		/// handlers clamp counts to the current pending amount.
		/// </summary>
		bool TutorialLimit()
		{
			if (QuestsUtils.InTutorial())
			{
				// In the tutorial the cap is the parent's available unit capacity, compared with
				// the virtual queue including the pending item.
				return _virtualQueue.Used >= _bld.Parent.Weapons.CapacityAvailable(WeaponType.Unit);				
			}

			if (ForceTutorialProduce > 0)
			{
				// In forced mode the cap applies while produced weight is still below capacity but
				// the queued total has filled it.
				return Share.City.Weapons.ProducedWeight(_bld.ProduceType) < Share.City.Buildings.WeaponCapacity(_bld.ProduceType) && Full;
			}
			
			return false;
		}
		
		
		void OnWeaponInfo(int id)
		{
			_onInfo(_bld.ProduceType, id);
		}


        /// <summary>
        /// Commits a hold: it adjusts for the unit sent on first tap, then tries decreasing counts
        /// until one is accepted and commits that many.
        /// </summary>
        void OnUnitReleased(int id, int cnt)
        {
	        _taps++;
	        
	        // The first unit was already committed on press, so only the remainder is committed
	        // here.
	        if (_firstGone)
	        {
		        --cnt;
	        }
			
	        _firstGone = false;

	        if (cnt > _maxTap)
		        _maxTap = cnt;

			// Only the pending item of the same weapon with a positive count is committed; a stale
			// release does nothing beyond the tap statistics.
			if (id != _virtualItem.Description) return;

			if (_virtualItem.Count <= 0) return;

			// Under the tutorial cap the released count is replaced by what the press handler
			// already clamped.
			if (TutorialLimit())
			{
				cnt = _virtualItem.Count;
			}

			IWeaponDescription wp = Share.ConfigCity.GetWeaponDescription(_bld.ProduceType, id);
			// The reply for the full count is kept for the message below, even when a smaller
			// count is committed; for example 5 requested with room for 3 tries 5 and 4, commits
			// 3, and still shows the no-place warning.
			ChangeCityReply reply = cnt == 0 ? ChangeCityReply.Success : Share.Client.City.Produce(_bld.Index, wp, cnt);

			// Stops at the largest accepted count, or leaves cnt at 0 when none fits.
			for (; cnt > 0; --cnt)
			{

				if (Share.Client.City.Produce(_bld.Index, wp, cnt) == ChangeCityReply.Success)	break;
			}

			_virtualItem = new QueuedProduction();
			ButtonForUnit(id).ThisButton.ForceRelease();

			// Only a positive count is committed, together with the same amount added to the
			// ordered dictionary.
			if (cnt > 0)
			{
				_ordered.Increase(wp, cnt);
				Share.Client.City.Produce(_bld.Index, wp, cnt, true);
			}

			switch (reply)
			{
				case ChangeCityReply.InvalidCount:
					MessageBoxLayer.Warning(LangUtils.Lang("Production.NoPlaceInQueue"));
					break;
				case ChangeCityReply.NoResources:
					MessageBoxLayer.ShowMoreSteam();
					break;
				case ChangeCityReply.Success:
					break;
				default:
					Debug.LogError("unknown error code here: " + reply);
					break;
			}
			
			OnSomethingUpdated();
			
        }

		
		/// <summary>
		/// Called repeatedly during a hold with a growing count; it tests the count against the
		/// client and updates the pending item rather than committing, except for the first unit.
		/// </summary>
		void OnUnitPressed(int id, int cnt, int dif)		
		{
			// Adding one back when the first unit is already gone keeps the later decrement from
			// shrinking the clamped count.
			if (TutorialLimit())
			{
				if (ForceTutorialProduce > 0 && TutorialFinishNow.activeSelf)
				{
					_speedUpTutorialFinishNow = true;
				}
				cnt = _virtualItem.Count + (_firstGone ? 1 : 0);
			}

			if (_firstGone)
			{
				--cnt;
			}

			IWeaponDescription wp = Share.ConfigCity.GetWeaponDescription(_bld.ProduceType, id);
            
			// Pressing another weapon first commits the pending order of the previous one, and a
			// pending dequeue is finished so only one gesture is ever pending.
			if (_virtualItem.Description != id && _virtualItem.Count > 0)
			{
				OnUnitReleased(_virtualItem.Description, _virtualItem.Count);
			}
			
			if (_virtualItem.Count < 0)
			{
				DequeueReleased(_virtualItem.Description, -_virtualItem.Count);
			}

			if (QuestsUtils.InTutorial())
			{
				Share.Statistic.SendEvent("order_1", true);
			}
			
			ChangeCityReply reply = Share.Client.City.Produce(_bld.Index, wp, cnt);
			if (reply == ChangeCityReply.Success)
			{
				// Queued weight here uses this building's real queue, not the virtual one, so the
				// pending item is not counted twice.
				int producedWeight = Share.City.Weapons.ProducedWeight(_bld.ProduceType) + QueuesSum(false);
				int producedMax = Share.City.Buildings.WeaponCapacity(_bld.ProduceType);
				
				// Stops the hold once it would overflow capacity although one more unit fits: with
				// max 20, weight 14 and unit weight 2, a count of 5 gives 24, so was = 6 / 2 = 3
				// and those 3 are committed at once.
				if ((producedWeight + wp.Weight) < producedMax && (producedWeight + cnt * wp.Weight) >= producedMax)
				{
					int was = (producedMax - producedWeight) / wp.Weight;
					
					_firstGone = false;
					_virtualItem = new QueuedProduction(id, was);
					
					OnUnitReleased(id, was);
					return;
				}
				else
				{
					// A first tap is a positive count while nothing positive was pending; that
					// single unit is committed immediately and removed from the pending count.
					bool firstTapped = _virtualItem.Count <= 0 && cnt > 0;

					_virtualItem = new QueuedProduction(id, cnt);

					if (firstTapped && !_firstGone)
					{
						_firstGone = true;
						--_virtualItem.Count;

						_ordered.Increase(wp, 1);
						Share.Client.City.Produce(_bld.Index, wp, 1, true);						
					}
				}
			}			
			else
			{
				// A rejected count is handed straight to the release logic, which searches
				// downward for a count that is accepted.
				_virtualItem = new QueuedProduction(id, cnt);
				OnUnitReleased(id, cnt);
			}
			
			OnSomethingUpdated();
		}
		
		
		void ClearProductionList()
		{
			Share.Pools.UiPool.AllChildrenToPool(ProductionList, checkChildren: true);
		}
		
		
		void ClearQueueList()
		{
			Share.Pools.UiPool.AllChildrenToPool(Queue, checkChildren: true);
		}
		

		/// <summary>
		/// Shows the head of the queue in the large slot and the rest as pooled panels, reusing
		/// existing children so a hold does not rebuild the list on each tick.
		/// </summary>
		void InitQueue()
		{
			List<QueuedProduction> queue = _virtualQueue.Queue;

			if (queue.Count == 0)
			{
				NoProductionText.text = _bld.ProduceType == WeaponType.Spell ? LangUtils.Lang("Barrack.Hint2") : LangUtils.Lang("Barrack.Hint");																												
				NoProduction.SetActive(true);
				ClearQueueList();			
			}
			else
			{
				NoProduction.SetActive(false);
				
				// Units are shown as a rendered model, spells as a loaded sprite.
				IWeaponDescription unit = Share.ConfigCity.GetWeaponDescription(_bld.ProduceType, queue[0].Description);

				if (_bld.ProduceType == WeaponType.Unit)
				{
					BigImage.gameObject.SetActive(false);
					BigImageModel.Set(unit.Id, unit.LearnedLevel());
				}
				else
				{
					if (BigImageModel.gameObject.activeSelf)
					{
						BigImageModel.gameObject.SetActive(false);
					}
					BigImage.gameObject.SetActive(true);
					Share.ImageManager.LoadWeaponSprite(_bld.ProduceType, unit.Id, unit.LearnedLevel(), BigImage);
				}

				// Index 0 always refers to the head entry, so the large minus button is rebound to
				// it on each refresh.
				Count.text = "x" + queue[0].Count;

				BigMinus.Events(
					(cnt, dif) => OnDequeuePressed(0, cnt, dif),
					cnt => DequeueReleased(0, cnt)
				);

				// Queue entry i is shown by child i-1 because entry 0 uses the large slot; new
				// panels get index i so dequeue handlers receive the queue index.
				for (int i = 1; i < queue.Count; ++i)
				{
					GameObject q;					
					WeaponPanelScript panelScript;
					if (Queue.childCount >= i)
					{
						q = Queue.GetChild(i - 1).gameObject;
						panelScript = q.GetComponent<WeaponPanelScript>();

						if (panelScript.DescriptionId != queue[i].Description)
						{
							panelScript.SetSprite(_bld.ProduceType, queue[i].Description);
						}
						
						panelScript.SetCount(queue[i].Count, false);
						
					}
					else
					{
						q = PoolUtils.GetFromUiPool(Share.PrefabLinks.UiLinks.UnitProductionPanelPrefab);
						q.transform.SetParent(Queue, false);

						panelScript = q.GetComponent<WeaponPanelScript>();
						panelScript
							.Set(_bld.ProduceType, queue[i].Description, 0, false)
							.SetIndex(i)
							.SetCount(queue[i].Count, false);

						panelScript.EnablePressAndHold(OnDequeuePressed, (index, cnt) => DequeueReleased(index, cnt));
						panelScript.EnableMinus();
						if(Platform.MobileWithEditor)
							panelScript.EnableExtendedClick();
					}
				}
				
				// Returns children beyond queue.Count-1 to the pool when the queue has shrunk.
				Share.Pools.UiPool.TailChildrenToPool(Queue, queue.Count - 1, resetPool: false, checkChildren: true);				
			}

			// Layout is forced first so the scroll position read below reflects the new content
			// size before it is clamped to the 0 to 1 range.
			Canvas.ForceUpdateCanvases();
			ScrollRect scrollRect = Queue.transform.parent.parent.GetComponent<ScrollRect>();
			if(scrollRect.verticalNormalizedPosition < 0)
			{
				scrollRect.verticalNormalizedPosition = 0;
			}
			if(scrollRect.verticalNormalizedPosition > 1)
			{
				scrollRect.verticalNormalizedPosition = 1;
			}
		}
		

		/// <summary>
		/// Commits a pending dequeue at a queue index, trying decreasing counts and returning
		/// whether the final request succeeded; it returns false when the pending item is not a
		/// dequeue at this index.
		/// </summary>
		bool DequeueReleased(int index, int cnt)
		{
			if (index != _virtualItem.Description) return false;
			if (_virtualItem.Count >= 0) return false;
			
			for (; cnt > 0; --cnt)
			{

				if (Share.Client.City.Dequeue(_bld.Index, index, cnt) == ChangeCityReply.Success)
				{
					break;
				}
			}
			
			_virtualItem = new QueuedProduction();
			ReleaseDequeButton(index);
			if (cnt > 0)
			{
				// The ordered dictionary is adjusted before the dequeue is committed, while the
				// queue slot still resolves to its weapon description.
				_ordered.Increase(_bld.DescriptionInQueue(index), -cnt);
				bool success = Share.Client.City.Dequeue(_bld.Index, index, cnt, true) == ChangeCityReply.Success;
				
				OnSomethingUpdated();				
				return success;
			}

			return false;
		}
		
		
		/// <summary>
		/// Handles a hold on a queue minus button: it finishes any other pending gesture, tests the
		/// dequeue, and records it as a negative pending item.
		/// </summary>
		void OnDequeuePressed(int index, int cnt, int dif)
		{		
			if (_virtualItem.Count > 0)
			{
				OnUnitReleased(_virtualItem.Description, _virtualItem.Count);
			}
			
			if (_virtualItem.Description != index && _virtualItem.Count < 0)
			{
				DequeueReleased(_virtualItem.Description, -_virtualItem.Count);
			}

			ChangeCityReply result = Share.Client.City.Dequeue(_bld.Index, index, cnt);

			if (result == ChangeCityReply.Success)
			{
				// The length is taken before the sync so the check below can see whether the
				// pending dequeue empties the slot.
				_queueLengthOnDequeue = _virtualQueue.Count;
				_virtualItem = new QueuedProduction(index, -cnt);
				SyncVirtualQueue();
				
				// If the slot disappeared or would hold nothing, the dequeue is committed now
				// instead of waiting for release.
				int was = _queueLengthOnDequeue != _virtualQueue.Count ? 0 : _virtualQueue[index].Count;
				
				if (was <= 0)
				{
					DequeueReleased(index, cnt);
				}
				else
				{
					OnSomethingUpdated();										
				}
			}
			else
			{
				DequeueReleased(index, cnt);
			}
			
		}

		
		/// <summary>
		/// Releases the minus control of a queue index; when no child matches that index, every
		/// queue button is released.
		/// </summary>
		void ReleaseDequeButton(int index)
		{
			if (index == 0)
			{
				BigMinus.ForceRelease();
			}
			else if (Queue.childCount > index - 1)
			{
				Queue.GetChild(index - 1).GetComponent<WeaponPanelScript>().ThisButton.ForceRelease();
			}
			else
			{
				for (int i = 0, lim = Queue.childCount; i < lim; ++i)
				{
					Queue.GetChild(i).GetComponent<WeaponPanelScript>().ThisButton.ForceRelease();
				}
			}
		}

		/// <summary>
		/// Based on the cached totals from the last InitTextsAndButtons, so it can be stale until
		/// the next refresh.
		/// </summary>
		public bool Full
		{
			get { return _prevTotal >= _prevTotalMax; }
		}
		
		/// <summary>
		/// These getters turn the -1 reset marker into 0 for callers.
		/// </summary>
		public int PrevTotal { get { return _prevTotal >= 0 ? _prevTotal : 0; } }

		public int PrevTotalMax { get { return _prevTotalMax >= 0 ? _prevTotalMax : 0; } }
		
		/// <summary>
		/// Updates the queue and total labels only when their numbers change, then shows either the
		/// stopped panel or the timers and finish-now button.
		/// </summary>
		void InitTextsAndButtons()
		{
			int used = _virtualQueue.Used;
			int length = ((ProducerLevel)_bld.LevelDescription).QueueLength;

			if (_prevUsed != used || _prevLength != length)
			{
				QueueTxt.text = LangUtils.Lang("Production.QueueLength", used, length);
				_prevUsed = used;
				_prevLength = length;
			}


			int produced = Share.City.Weapons.ProducedWeight(_bld.ProduceType);

			int preview = produced + QueuesSum();
			int max = Share.City.Buildings.WeaponCapacity(_bld.ProduceType);
			
			if (_prevTotal != preview || _prevTotalMax != max)
			{
				// Once the total reaches capacity the label keeps its own color; below capacity it
				// is drawn in red.
				string color = preview >= max ? ColorUtility.ToHtmlStringRGB(TotalUnits.color) : "FF0000";
				TotalUnits.text = LangUtils.Lang("Production.TotalUnits", preview, max, color);
				_prevTotal = preview;
				_prevTotalMax = max;
			}

			TutorialClose.SetActive(QuestsUtils.InTutorial() && !QuestsUtils.TutorialNeedProduce());
			
			UpdateTutorialFinishNow();
			UpdateTutorialProduce();
			
			if (_virtualQueue.Count == 0)
			{
				ButtonBlock.SetActive(false);
			}
			else
			{
				int description = _virtualQueue.CurrentProductionDescriptionId;
				int weight = Share.ConfigCity.WeaponWeight(_bld.ProduceType, description);

				// Production counts as stopped when the queue is paused or the current item's
				// weight no longer fits under capacity.
				if (_virtualQueue.PausedNow || (produced + weight > max))
				{
					Stopped.SetActive(true);
					StoppedUnit.SetActive(_bld.ProduceType == WeaponType.Unit);
					StoppedSpell.SetActive(_bld.ProduceType == WeaponType.Spell);
					
					TotalTimeLabel.SetActive(false);
					
					TotalTime.gameObject.SetActive(false);					
					ProgressBar.gameObject.SetActive(false);					
					CurrentTime.gameObject.SetActive(false);					
					NowButton.transform.parent.gameObject.SetActive(false);
				}
				else
				{							
					Stopped.SetActive(false);
					StoppedUnit.SetActive(false);
					StoppedSpell.SetActive(false);

					// A paused building gets frozen timers measured from now; otherwise the timers
					// count toward the queue finish and from the production start.
					if (_bld.Paused)
					{
						TotalTime.Set(Share.City.Now, _virtualQueue.TotalDuration).SetUpdating(false);						
						CurrentTime.Set(Share.City.Now, _virtualQueue.FirstDuration).SetUpdating(false);					
					}
					else
					{					
						TotalTime.Set(_virtualQueue.FinishTime);
						CurrentTime.Set(_bld.ProductionStart, _bld.FirstDuration);
					}

					TotalTimeLabel.SetActive(true);
					
					ProgressBar.gameObject.SetActive(true);					
					
					TotalTime.gameObject.SetActive(true);				
					CurrentTime.gameObject.SetActive(true);				

					NowButton.Set(ImmediateCost, ImmediateComplete);
					NowButton.SetDisabled(CheckImmediateDisabled, LangUtils.Lang("Production.CantCompleteWarning"));
	
					NowButton.transform.parent.gameObject.SetActive(true);
				}
				
				ButtonBlock.SetActive(true);
			}
			
		}

		void UpdateTutorialProduce()
		{
			// The produce arrow is shown only while capacity is not yet full.
			TutorialProduce.SetActive((QuestsUtils.InTutorial() || ForceTutorialProduce == 2) && !Full);
		}

		void UpdateTutorialFinishNow()
		{
			// The finish-now arrow needs a full capacity and an available immediate completion; a
			// pending speed-up request is consumed here even when the arrow stays hidden.
			TutorialFinishNow.SetActive((QuestsUtils.InTutorial() || ForceTutorialProduce > 0) && Full && !CheckImmediateDisabled());

			if (_speedUpTutorialFinishNow)
			{
				_speedUpTutorialFinishNow = false;
				
				if (TutorialFinishNow.activeSelf)
				{
					TutorialArrowAnimator arrow = TutorialFinishNow.GetComponent<TutorialArrowAnimator>();
					if (arrow != null)
						arrow.SpeedUp(3, 0.8f);
				}
			}
		}

		/// <summary>
		/// Sums queue usage over all finished producers of this building's type; with withVirtual
		/// false, this building contributes its real queue usage instead of the virtual one.
		/// </summary>
		public int QueuesSum(bool withVirtual = true)
		{
			int r = 0;

			foreach (ProducerBuilding bld in Share.City.Buildings.GetProducers())
			{
				if (bld.UnderConstruction) continue;

				if (this._bld == bld && withVirtual != false)
				{
					r += _virtualQueue.Used;
				}
				else if (bld.ProduceType == this._bld.ProduceType)
				{
					r += bld.QueueUsed;
				}
			}
			
			return r;
		}

		/// <summary>
		/// Returns true when no finished producer of the type has a running, non-empty queue,
		/// including when there are none.
		/// </summary>
		public static bool AllStopped(WeaponType type)
		{
			foreach (ProducerBuilding bld in Share.City.Buildings.GetProducers())
			{
				if (bld.UnderConstruction) continue;
				
				if (bld.ProduceType == type && bld.QueueUsed > 0 && !bld.Paused)
				{
					return false;
				}
			}

			return true;
		}
		
		/// <summary>
		/// Treats a missing virtual queue as disabled so the tutorial checks work before Set.
		/// </summary>
		public bool CheckImmediateDisabled()
		{
			return _virtualQueue == null || !_virtualQueue.ImmediateCompleteAvailable;
		}
		
		private void ImmediateComplete()
		{
			_immediate = true;
			Share.Client.City.ImmediateComplete(_bld.Index);
		}
		
		int ImmediateCost()
		{
			// Negative cost values from the worker utilities are shown as 0.
			return Math.Max(WorkerUtils.ImmediateCompleteCost(_virtualQueue).Value, 0);
		}
		
		WeaponPanelScript ButtonForUnit(int id)
		{
			for (int i = 0, lim = ProductionList.transform.childCount; i < lim; ++i)
			{
				WeaponPanelScript wp = ProductionList.transform.GetChild(i).GetComponent<WeaponPanelScript>();
				if (wp.Index == id) return wp;
			}

			return null;
		}

		/// <summary>
		/// Central refresh: it first reconciles a pending dequeue with a queue that changed under
		/// it, then resyncs and redraws every part of the window.
		/// </summary>
		public void OnSomethingUpdated()
		{
			// A changed queue length during a dequeue means the head entry left the queue, so
			// every index moved down by one.
			if (_virtualItem.Count < 0 && _virtualQueue.Count != _queueLengthOnDequeue)
			{
				// The shifted index is committed right away, and when that commit succeeds the
				// redraw is skipped because DequeueReleased already refreshed the window.
				if (_virtualItem.Description > 0)
				{
					_virtualItem = new QueuedProduction(_virtualItem.Description - 1, _virtualItem.Count);
					if (DequeueReleased(_virtualItem.Description, -_virtualItem.Count))
					{
						return;
					}
				}
				else
				{
					_virtualItem = new QueuedProduction();
					ReleaseDequeButton(0);
				}
			}

			// Order matters: the panels, texts and queue below all read the freshly synced virtual
			// queue.
			SyncVirtualQueue();

			UpdateProductionList();
			InitTextsAndButtons();
			InitQueue();
		}


		/// <summary>
		/// Returns pooled panels and unloads the large sprite and unit renderer when the window
		/// leaves the scene stack.
		/// </summary>
		internal void OnExitSceneStack()
		{			
			ClearProductionList();
			ClearQueueList();

			Share.ImageManager.UnloadSpriteFromImage(BigImage);

			UnitRendererHelper.Disable();
		}



		public void OnClose()
		{
			TutorialProduce.SetActive(false);
			
			// Tutorial close statistics include tap counts, whether finish-now was used, and
			// produced and queued weight.
			if (QuestsUtils.InTutorial())
			{
				var pars = new Dictionary<string, string>();
				
				pars.Add("n_taps", _taps.ToString());
				pars.Add("max_tap", _maxTap.ToString());
				pars.Add("finish_now", _immediate ? "1" : "0");
				
				pars.Add("n_produced", Share.City.Weapons.ProducedWeight(_bld.ProduceType).ToString());
				pars.Add("n_queued", QueuesSum().ToString());
															
				Share.Statistic.SendEvent("1st_wnd_make_close", pars, true);
				Share.Statistic.SendRepeatingEvent("wnd_make_close", pars, true, true);
			}				
		}
		
		
		/// <summary>
		/// Rebuilds the virtual queue from the building, then applies the pending item as extra
		/// production or as a removal.
		/// </summary>
		void SyncVirtualQueue()
		{
			_bld.CopyTo(_virtualQueue);
			if (_virtualItem.Count > 0)
			{
				_virtualQueue.Produce(_virtualItem.Description, _virtualItem.Count);
			}
			else if (_virtualItem.Count < 0 && _virtualItem.Description < _virtualQueue.Queue.Count)
			{
				_virtualQueue.Dequeue(_virtualItem.Description, -_virtualItem.Count);
			}
		}
	}
}
