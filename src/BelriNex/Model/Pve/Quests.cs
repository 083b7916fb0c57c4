/*
 * Tracks a player's quest progress: which quests are taken, which are completed, and which
 * completed quests still wait for a delayed reward, plus per-quest counters and an artifact
 * bitmask. The constructor hooks map and context events so that most game changes lead to
 * CheckConditions. CheckConditions scans all configured quests, takes those whose start condition
 * holds and completes those whose complete condition holds, repeating until a pass changes
 * nothing. Take and Complete re-enter CheckCompletion and CheckConditions, so a single event can
 * cascade through a chain of quests. Each state change calls Modified so the context marks quest
 * data as changed.
 */
using System;
using System.Collections.Generic;
using Common.Geometry;
using Common.Nexus;
using BelriNex.Model.Config;
using BelriNex.Model.User;

namespace BelriNex.Model.Pve {
    public class Quests: IQuestContext {
        public event Action<int> QuestTaken;
        public event Action<int> QuestComplete;

        /// <summary>
        /// Bitmask of collected artifact pieces: piece n sets bit n-1 (see AddArtifact).
        /// </summary>
        [Version(3)] public int Artifact;

        [Version(1)] public ListSet<int> Taken = new ListSet<int>();
        public HashSet<int> Completed = new HashSet<int>();
		// Completed but not removed from the map.
		[Version(1, 4)] public IList<QuestEvent> __Unseen = new List<QuestEvent>();

		/// <summary>
		/// Per-quest progress value. It is a kill count for KillCountCondition quests and a bitmask
		/// of finished works for WorkCondition quests, and Complete removes it.
		/// </summary>
		[Version(2)] public IDictionary<int, int> States = new Dictionary<int, int>();
		/// <summary>
		/// Quests completed with a Delayed reward whose reward has not yet been claimed through
		/// CollectReward.
		/// </summary>
		[Version(5)] public HashSet<int> Collectable = new HashSet<int>();
        [Version(6)] public int TutorialVersion;
        [Version(7)] public DateTime TutorialCompleteTime = DateTime.MinValue;

		/// <summary>
		/// Quests that CheckConditions skips because a descendant was already taken or completed.
		/// Nothing here removes entries, so a quest stays skipped for the life of this object.
		/// </summary>
		private readonly HashSet<int> _ignore = new HashSet<int>();
		private readonly IPveContext _context;
		private readonly Pve _pve;

		IPveMap IQuestContext.Map {
			get { return _pve.Map; }
		}

		IPveContextBase IQuestContext.PveContext {
			get { return _context; }
		}

		public Quests(IPveContext context, Pve pve) {
			_context = context;
			_pve = pve;

			// Subscribe to events.
			pve.Map.TreasurePicked += TreasurePicked;
			pve.Map.FightCompleted += FightCompleted;
			pve.Map.WorkCompleted += WorkCompleted;
			pve.Map.Path.PositionChanged += CheckConditions;
			pve.Map.Path.SailStarted += CheckConditions;
			pve.Map.CellRevealed += CellRevealed;
			_context.WeaponsChanged += CheckConditions;
			_context.BuildingConstructed += CheckConditions;
			_context.StatisticsChanged += CheckConditions;
			_context.NameChanged += CheckConditions;
		}

        public bool HasTutorial {
            get { return TutorialQuest() != 0; }
        }

        /// <summary>
        /// Returns the first taken tutorial quest that still exists in config, or 0 when there is
        /// none; HasTutorial tests for that 0.
        /// </summary>
        public int TutorialQuest() {
            for (var i = 0; i < Taken.Count; ++i) {
                var id = Taken[i];
                if (!Quest.IsTutorial(id)) continue;
                if (_context.Config.Quest[id] != null) 
                    return id;
            }
            return 0;
        }

		// For new users.
		public void CreateDefault() {
            TutorialVersion = _context.Config.Quest.TutorialVersion;
		}

		// Called on user enter.
		public bool Enter() {
            // When the config tutorial version differs from the stored one, a player still holding
            // a tutorial quest that exists in config keeps the old version. In that case Enter
            // returns true and skips CheckConditions. Completing quest 25 or 30 prevents keeping,
            // and the stored version is then updated.
            if (TutorialVersion != _context.Config.Quest.TutorialVersion) {
                var keep = false;
                if (!Completed.Contains(25) && !Completed.Contains(30)) {
                    foreach (var id in Taken)
                        if (Quest.IsTutorial(id) && _context.Config.Quest.HasQuest(id)) {
                            keep = true;
                            break;
                        }
                }
                if (keep) return true;
                Modified();
                TutorialVersion = _context.Config.Quest.TutorialVersion;
            }
			CheckConditions();
            return false;
		}

        public void ResetQuest(int id) {
            Taken.Remove(id);
            Completed.Remove(id);
            Collectable.Remove(id);
            Modified();
        }

		/// <summary>
		/// With keepTutorial, only non-tutorial quests listed in the current config are removed, so
		/// ids missing from config remain. Otherwise all three sets are emptied. States and _ignore
		/// are left as they are, and Artifact is cleared in both cases.
		/// </summary>
		public void Reset(bool keepTutorial) {
		    if (keepTutorial) {
		        foreach (var quest in _context.Config.Quest.Quests)
		            if (!Quest.IsTutorial(quest.Id)) {
		                Taken.Remove(quest.Id);
		                Completed.Remove(quest.Id);
		                Collectable.Remove(quest.Id);
		            }
		    }
		    else {
		        Taken.Clear();
		        Completed.Clear();
		        Collectable.Clear();
		    }
			Artifact = 0;
			Modified();
		}

	    public void CheckConditions() {
			var quests = _context.Config.Quest.Quests; // For perf.
            bool theresMore;
	        // Repeats the pass while something was taken or completed, because one quest changing
	        // can make another's condition true. Complete also calls this method recursively.
	        do {
	            theresMore = false;
                if (quests != null)
                    foreach (var quest in quests) {
                        if (Completed.Contains(quest.Id) || _ignore.Contains(quest.Id))
                            continue;
                        if (!Taken.Contains(quest.Id)) {
                            // A quest with no start condition is taken as soon as it is neither
                            // completed nor ignored.
                            if (quest.StartCondition != null && !quest.StartCondition.Invoke(quest, this, false))
                                continue;
                            if (ShouldIgnore(quest.Id)) _ignore.Add(quest.Id);
                            else {
                                Take(quest);
                                theresMore = true; // New quest may complete right away.
                            }
                            continue;
                        }
                        theresMore |= CheckCompletion(quest);
                    }
	        } while (theresMore);
	    }

        private void Modified() {
            _context.SetQuestsModified();
        }

	    public bool IsComplete(int id) {
		    return Completed.Contains(id);
	    }

        public bool IsTaken(int id) {
            return Taken.Contains(id);
        }

	    public bool IsTakenOrComplete(int id) {
	        return Taken.Contains(id) || Completed.Contains(id);
	    }

	    public bool IsCampaignLevelComplete(int id, int level) {
	        CampaignStatus status;
	        return _pve.Campaigns.TryGetValue(id, out status) && status.LevelStatus(level).Stars > 0;
	    }

        /// <summary>
        /// With doIt false it only reports whether the reward is available, so callers can validate
        /// before acting; TapClose follows the same pattern.
        /// </summary>
        public PveReply CollectReward(Quest quest, bool doIt) {
            if (!Collectable.Contains(quest.Id))
                return PveReply.NotAvailable;
            if (doIt) {
                var resources = quest.Reward;
                _context.AddResource(ref resources, true);
                Collectable.Remove(quest.Id);
                Modified();
            }
            return PveReply.Success;
        }

        /// <summary>
        /// Completes a taken quest when the ship is idle or exploring and within Manhattan distance
        /// 1 of one of the quest's points. For example, a ship at (4,7) reaches (5,7) but not
        /// (5,8). A quest with no points succeeds anywhere. The first point in range decides,
        /// giving NotRevealed if it is hidden; no point in range gives TooFar, and any other map
        /// status gives Sailing.
        /// </summary>
        public PveReply TapClose(int quest, bool doIt) {
            if (!Taken.Contains(quest))
                return PveReply.NotExist;
            var questInfo = _context.Config.Quest[quest];
            var result = PveReply.TooFar;
            if (questInfo.Points.Length > 0) {
                switch (_pve.Map.Status) {
                case PveStatus.Idle:
                case PveStatus.Explore:
                    var position = _pve.Map.Path.Position;
                    foreach (var point in questInfo.Points)
                        if (Math.Abs(point.X - position.X) + Math.Abs(point.Y - position.Y) <= 1) {
                            if (_pve.Map.Revealed(point))
                                result = PveReply.Success;
                            else
                                return PveReply.NotRevealed;
                            break;
                        }
                    break;
                default:
                    return PveReply.Sailing;
                }
            }
            else
                result = PveReply.Success;
            if (result != PveReply.Success)
                return result;
            if (doIt)
                Complete(questInfo);
            return result;
        }

        /// <summary>
        /// Clears any earlier completion and pending reward so the quest can be taken again; start
        /// conditions are not checked here.
        /// </summary>
        public void Take(int id) {
            var quest = _context.Config.Quest[id];
            Completed.Remove(quest.Id);
            Collectable.Remove(quest.Id);
            Take(quest);
            Modified();
        }

		public void Complete(int id) {
			var quest = _context.Config.Quest[id];
			Complete(quest);
            Modified();
		}

        public void AddArtifact(int piece) {
            // For example, piece 3 sets bit 2 (value 4). A piece already held leaves Artifact
            // equal, so no event is added and nothing is marked modified.
            var n = Artifact | (1 << (piece - 1));
            if (Artifact != n) {
                Artifact = n;
                _pve.Map.Path.AddEvent(new ArtifactGiven(piece));
                Modified();
            }
        }

        /// <summary>
        /// Adds the id to Taken before running StartAction and raising QuestTaken, then tests
        /// completion at once, so a quest whose condition already holds completes inside this call.
        /// </summary>
        private void Take(Quest quest) {
			Taken.Add(quest.Id);
			if (quest.StartAction != null)
				quest.StartAction.Invoke(quest, this, false);
            if (!Quest.IsBaseHelper(quest.Id))
                _pve.Map.Path.AddEvent(new QuestTaken(quest.Id));
            Modified();
			if (QuestTaken != null)
				QuestTaken(quest.Id);
			CheckCompletion(quest);
		}

		private bool CheckCompletion(Quest quest) {
		    if (_context == null)
		        throw new NullReferenceException("context is null?");
		    var completed = quest.CompleteCondition != null && quest.CompleteCondition.Invoke(quest, this, false);
		    // A tutorial quest also counts as complete once CountBuilding, called with HqIds, 3
		    // and false, returns a positive count.
		    if (!completed && Quest.IsTutorial(quest.Id) && _context.CountBuilding(HqIds, 3, false) > 0)
                completed = true;
		    if (completed)
		        Complete(quest);
		    return completed;
		}

        static readonly int[] HqIds = {1};

        /// <summary>
        /// The id goes into Completed before FinishAction and the nested CheckConditions, so the
        /// re-scan skips it. Taken and States are cleared before the reward is handed out.
        /// </summary>
        private void Complete(Quest quest) {
            Completed.Add(quest.Id);
            if (quest.FinishAction != null)
                quest.FinishAction.Invoke(quest, this, false);
			if (!Quest.IsBaseHelper(quest.Id))
                _pve.Map.Path.AddEvent(new QuestComplete(quest.Id));
			Taken.Remove(quest.Id);
            States.Remove(quest.Id);
			var resources = quest.Reward;
			// Ship rewards go to the ship, Base rewards go to the context, Delayed rewards wait in
			// Collectable for CollectReward, and Fake grants nothing.
			switch (quest.RewardType) {
			case RewardType.Ship:
				_pve.Map.Ship.AddResources(resources);
				break;
			case RewardType.Base:
				_context.AddResource(ref resources, true);
				break;
			case RewardType.Fake:
				break;
            case RewardType.Delayed:
                Collectable.Add(quest.Id);
                break;
            }
            Modified();
			if (QuestComplete != null)
				QuestComplete(quest.Id);
			CheckConditions();
            // Records the tutorial finish time only once, when a tutorial quest completes and no
            // tutorial quest remains taken. The check runs after CheckConditions, so a follow-up
            // tutorial quest taken there prevents it.
            if (TutorialCompleteTime == DateTime.MinValue && Quest.IsTutorial(quest.Id) && !HasTutorial) {
                TutorialCompleteTime = _context.Now;
                Modified();
            }
        }

	    private void TreasurePicked(Vector point, PveTreasure treasure) {
	        CheckConditions();
	    }

		/// <summary>
		/// On a win, each taken KillCountCondition quest has the fight's count for its monster
		/// added to States, and conditions are then re-checked. A loss changes nothing.
		/// </summary>
		private void FightCompleted(Vector point, PveFight fight, bool won) {
            if (won) {
				foreach (var id in Taken) {
					var quest = _context.Config.Quest[id];
					if (quest != null) {
					    if (quest.CompleteCondition is KillCountCondition)
					        foreach (var m in fight.Monsters)
					            if (m.Key == ((KillCountCondition)quest.CompleteCondition).Monster) {
					                States.Increase(id, m.Value);
					                Modified();
					                break;
					            }
					}
				}
				CheckConditions();
			}
		}

		private void WorkCompleted(Vector point, PveWork work) {
			foreach (var id in Taken) {
				var cond = _context.Config.Quest[id];
				if (cond != null) {
					var workCondition = cond.CompleteCondition as WorkCondition;
					if (workCondition != null) {
						for (var i = 0; i < workCondition.Works.Length; ++i) {
							var name = workCondition.Works[i];
							if (name == work.Name) {
								// The i-th work in the condition's list sets bit i, so the third
								// work sets 4; finishing the same work again leaves the state
								// unchanged.
								var bit = 1 << i;
								int value;
								if (States.TryGetValue(id, out value))
									States[id] = value | bit;
								else
									States.Add(id, bit);
                                Modified();
                                break;
							}
						}
					}
				}
			}
			CheckConditions();
		}

        /// <summary>
        /// A quest with no entry reads as 0, because TryGetValue leaves value at its default.
        /// </summary>
        int IQuestContext.State(int id) {
            int value;
            States.TryGetValue(id, out value);
            return value;
        }

        /// <summary>
        /// Base-helper quests are never ignored; any other quest is ignored once one of its
        /// descendants is taken or completed.
        /// </summary>
        private bool ShouldIgnore(int id) {
            var quest = _context.Config.Quest[id];
            if (Quest.IsBaseHelper(id)) 
                return false;
            foreach (var o in quest.Descendants)
                if (Taken.Contains(o) || Completed.Contains(o))
                    return true;
            return false;
		}

        private void CellRevealed(Vector cell) {
            CheckConditions();
	    }
	}
}
