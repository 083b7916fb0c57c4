/*
 * Drives the ship animation on the PVE map by comparing a seen cursor (the leg, point and event
 * the player has watched) with the path state in Share.User.Pve.Map. A path has an outbound Points
 * list and a Return list. GetNextAnimationStep advances the cursor one point at a time,
 * GetShipTransform turns a cursor into a position, facing and speed, and MoveTo or MarkEventAsDone
 * send the new cursor through PveService. Hold, Units and ClanUnits report the current event's
 * pre-event snapshot while an unseen event remains. Between calls the class keeps the last ship
 * rotation and a cached current event keyed by EventsHashCode.
 */
namespace BelriNex.Unity.Game
{
    using System;
    using System.Collections.Generic;
    using Client.Net;
    using global::Common.Geometry;
    using Model.Config;
    using Model.Pve;
    using Model.Types;
    using BelriNex.Unity.Game.Ui.Pve;
    using UnityEngine;

    public class PveAnimator
    {
        public readonly Rotation RotationAtBase = Rotation.R180;
        public TimeSpan EditPathTimelength;
        public int RevealedPercent = -1;

        private PveEvent? _currentEvent;
        /// <summary>
        /// The fallback facing when a pose cannot be derived from the path. It is overwritten at
        /// the end of each GetShipTransform call and by SetShipRotateInEditMode.
        /// </summary>
        private Rotation _lastShipRotation;
        /// <summary>
        /// Starts at -1, which differs from any key built from non-negative indices, so the first
        /// CurrentEvent call computes the event.
        /// </summary>
        private int _lastEventsHashCode = -1;

        public PveAnimator()
        {
            this._lastShipRotation = this.RotationAtBase;
        }

        public PveMap Map
        {
            get { return Share.User.Pve.Map; }
        }

        public PveService Service
        {
            get { return Share.Client.Pve; }
        }

        /// <summary>
        /// Both sides are ranked with CalcIndexHash, so any return-leg index ranks above every
        /// outbound index. The animation is pending while the cursor trails the path's PointIndex
        /// by more than one, or while non-quest events are unseen. For example, a cursor at
        /// outbound 2 against PointIndex 5 gives 3 &lt; 5, which is true; a cursor at 4 gives 5
        /// &lt; 5, which is false.
        /// </summary>
        public bool InAnimation
        {
            get
            {
                var seenSeen = CalcIndexHash(this.Map.Path.Seen.Return, this.Map.Path.Seen.GetPointIndex());
                var seenPath = CalcIndexHash(this.Map.Path.Return.Count > 0, this.Map.Path.PointIndex);
                return seenSeen + 1 < seenPath || this.HasNewEvents(true);
            }
        }

        /// <summary>
        /// True when the PVE scene is missing or inactive, or when a select layer, a fight result,
        /// a campaign view or a quest dialog is open.
        /// </summary>
        public bool PauseAnimation
        {
            get
            {
                var pveScene = Share.PrimaryScenes.PveScene;
                return pveScene == null ||
                       !pveScene.Active ||
                       pveScene.ActiveSelectLayer ||
                       (pveScene.FightResultLayer != null && pveScene.FightResultLayer.Active) ||
                       pveScene.OpenCampaign ||
                       QuestsUtils.InDialog();
            }
        }

        /// <summary>
        /// Path editing is allowed only while the ship is idle or exploring, with no pending
        /// animation and no events left in the path.
        /// </summary>
        public bool EditMode
        {
            get
            {
                var path = this.Map.Path;
                return (path.Status == PveStatus.Idle || path.Status == PveStatus.Explore) &&
                       !this.InAnimation &&
                       path.Events.Count == 0;
            }
        }

        /// <summary>
        /// While an unseen event remains, this reports the hold as it was before that event, so the
        /// value changes only once the animation reaches it. Units and ClanUnits below work the
        /// same way.
        /// </summary>
        public Model.Types.Resources Hold
        {
            get
            {
                var ev = this.CurrentEvent();
                return ev != null ? ev.Value.HoldBeforeEvent : this.Map.Ship.Hold;
            }
        }

        public IList<Weapon> Units
        {
            get
            {
                var ev = this.CurrentEvent();
                return ev != null ? ev.Value.UnitsBeforeEvent : this.Map.Ship.Units;
            }
        }

        public IList<Weapon> ClanUnits
        {
            get
            {
                var ev = this.CurrentEvent();
                return ev != null ? ev.Value.ClanUnitsBeforeEvent : this.Map.Ship.ClanUnits;
            }
        }

        #region Service methods

        public Vector GetPosition()
        {
            return this.GetPosition(this.Map.Path.Seen);
        }

        public void SetShipRotateInEditMode(Rotation rot)
        {
            this._lastShipRotation = rot;
        }

        /// <summary>
        /// Cache key for CurrentEvent. It is built from the cursor's leg and point, plus 100000
        /// plus the event count when there are any events. For example, outbound point 3 with 2
        /// events gives 3 + 100002 = 100005.
        /// </summary>
        private int EventsHashCode
        {
            get
            {
                var pveEvents = this.Map.Path.Events;
                return CalcIndexHash(this.Map.Path.Seen.Return, this.Map.Path.Seen.Point) +
                       (pveEvents.Count <= 0 ? 0 : 100000 + pveEvents.Count);
            }
        }

        /// <summary> Возвращает текущее событие. Если промежуток между двумя событиями, возвращает второе. </summary>
        private PveEvent? CurrentEvent()
        {
            // The event is looked up again only when the key changes; otherwise the stored result
            // is returned.
            var hashCode = this.EventsHashCode;
            if (hashCode != this._lastEventsHashCode)
            {
                this._lastEventsHashCode = hashCode;
                var evIndex = this.GetNextEventIndex();
                this._currentEvent = evIndex >= 0 ? this.Map.Path.Events[evIndex] : new PveEvent?();
            }

            return this._currentEvent;
        }

        /// <summary> Возвращает индекс следующего непросмотренного события или -1. </summary>
        private int GetNextEventIndex()
        {
            int eventIndex = this.Map.Path.Seen.GetEventIndex();
            // A cursor at or past the end of the event list means no event is pending.
            return eventIndex >= this.Map.Path.Events.Count ? -1 : eventIndex;
        }

        /// <summary>
        /// Returns the point at the cursor's index on its leg, or Path.Position once the index
        /// passes the end of that leg.
        /// </summary>
        public Vector GetPosition(SeenPath seen)
        {
            var points = this.GetSeenPoints(ref seen);
            return seen.GetPointIndex() < points.Count ? points[seen.GetPointIndex()] : this.Map.Path.Position;
        }

        private IList<Vector> GetSeenPoints(ref SeenPath seen)
        {
            var path = this.Map.Path;
            // A cursor still on the outbound leg while the outbound list has fewer than two points
            // is moved to index 0 of the return leg. The change is written to the caller's
            // variable through ref.
            if (!seen.Return && path.Points.Count < 2 && path.Return.Count > 0)
            {
                seen.Return = true;
                seen.SetPointIndex(0);
            }

            return !seen.Return ? path.Points : path.Return;
        }

        /// <summary>
        /// Starts from the stored cursor and steps one point forward, switching legs when needed.
        /// The result is held back so it never reaches the path's own PointIndex on the same leg.
        /// </summary>
        public SeenPath GetNextAnimationStep()
        {
            var path = this.Map.Path;
            bool returning = path.Return.Count > 0;
            var newSeen = path.Seen;
            var newInd = newSeen.GetPointIndex() + 1;
            // If the cursor is on the return leg but the path no longer returns, the cursor
            // restarts at outbound index 0.
            if (newSeen.Return)
            {
                if (!returning)
                {
                    newSeen.Return = false;
                    newInd = 0;
                }
            }
            else if (returning)
            {
                // With no outbound points, the cursor jumps straight to return index 1.
                if (path.Points.Count == 0)
                {
                    newSeen.Return = true;
                    newInd = 1;
                }
                else
                {
                    // The return leg begins where Return[0] appears in Points, or after the last
                    // point if it does not appear. Passing that spot moves to return index 1,
                    // because index 0 is the shared join point. For example, if Return[0] is at
                    // Points[3] and the cursor is at 3, then newInd 4 > 3 switches to return index
                    // 1.
                    int p1Ind = path.Points.IndexOf(path.Return[0]);
                    int p1 = p1Ind < 0 ? path.Points.Count : p1Ind;
                    if (newInd > p1)
                    {
                        newSeen.Return = true;
                        newInd = 1;
                    }
                }
            }

            // Clamps to one point before PointIndex, with a minimum of 0. For example, PointIndex
            // 5 caps the cursor at 4.
            if (newInd >= this.Map.Path.PointIndex && newSeen.Return == returning)
            {
                newInd = this.Map.Path.PointIndex <= 0 ? 0 : this.Map.Path.PointIndex - 1;
            }

            newSeen.SetPointIndex(newInd);
            return newSeen;
        }

        /// <summary>
        /// The change in X takes priority: a larger b.X gives 1 and otherwise 3. With equal X, a
        /// larger b.Y gives 0 and otherwise 2, so identical points give 2.
        /// </summary>
        public static Rotation GetDir(Vector a, Vector b)
        {
            return (Rotation)(a.X != b.X ? (b.X <= a.X ? 3 : 1) : (b.Y <= a.Y ? 2 : 0));
        }

        /// <summary>
        /// Turns a cursor into a ship pose: the position, the facing, whether this step ends the
        /// animation, and whether to move at full speed. The chosen rotation is stored for later
        /// calls.
        /// </summary>
        public void GetShipTransform(SeenPath seen,
                                     out Vector pos,
                                     out Rotation rot,
                                     out bool endAnimation,
                                     out bool fullSpeed)
        {
            var path = this.Map.Path;
            var points = this.GetSeenPoints(ref seen);
            // With fewer than two points, the ship stays at Path.Position with its last facing and
            // the animation ends.
            if (points == null || points.Count < 2)
            {
                // такого быть не должно, но для порядка
                pos = path.Position;
                rot = this._lastShipRotation;
                endAnimation = true;
                fullSpeed = false;
            }
            else
            {
                int count = points.Count;
                int ptInd = seen.GetPointIndex();
                // Indexes past the end are clamped to the last point.
                if (ptInd >= count)
                {
                    ptInd = count - 1;
                }

                pos = points[ptInd];
                // At the last point the ship keeps facing along the final segment. ptInd is at
                // least 1 here because count is at least 2.
                if (ptInd + 1 >= count)
                {
                    rot = GetDir(points[ptInd - 1], pos);
                    endAnimation = true;
                    fullSpeed = false;
                }
                else
                {
                    // In this method, returning requires at least two return points, because
                    // Return[1] is read below.
                    var returning = path.Return.Count > 1;
                    endAnimation = ptInd + 1 >= path.PointIndex && seen.Return == returning;
                    Vector a;
                    // On the outbound leg at the join point of the return leg, the ship turns
                    // toward Return[1] and the step ends at normal speed.
                    if (!seen.Return && returning && path.Return[0] == pos)
                    {
                        a = path.Return[1];
                        endAnimation = true;
                        fullSpeed = false;
                        rot = GetDir(pos, a);
                    }
                    else
                    {
                        a = points[ptInd + 1];
                        // When the next point is HQ, the ship moves at normal speed and keeps the
                        // facing of the previous segment. At index 0 it faces toward HQ instead.
                        if (a == path.HqPosition)
                        {
                            fullSpeed = false;
                            rot = ptInd <= 0 ? GetDir(pos, a) : GetDir(points[ptInd - 1], pos);
                        }
                        else
                        {
                            // A fight at this cursor slows the ship and keeps its last facing;
                            // otherwise it faces the next point at full speed.
                            bool hasFight = this.InFight(seen) >= 0;
                            fullSpeed = !hasFight;
                            rot = !hasFight ? GetDir(pos, a) : this._lastShipRotation;
                        }
                    }
                }
            }

            // At HQ the facing is always RotationAtBase, whatever was chosen above.
            if (pos == path.HqPosition)
            {
                rot = this.RotationAtBase;
            }

            this._lastShipRotation = rot;
        }

        public void MoveTo(SeenPath newSeen)
        {
            this.Service.SetSeenPath(newSeen);
        }

        #endregion Service methods

        /// <summary>
        /// True when the cursor is on the same leg as the path and its index has run past that
        /// leg's points.
        /// </summary>
        public bool AtLastPoint()
        {
            var path = this.Map.Path;
            var seen = path.Seen;
            bool returning = path.Return.Count > 0;
            var points = !seen.Return ? path.Points : path.Return;
            return seen.Return == returning && !(seen.GetPointIndex() < points.Count);
        }

        /// <summary>
        /// Returns the first monster id of a fight at the cursor's position, or -1 if there is
        /// none. On the outbound leg, unseen fight-result events are checked first.
        /// </summary>
        public int InFight(SeenPath seen)
        {
            var pos = this.GetPosition(seen);

            // бои наперед
            if (!seen.Return)
            {
                int ind = this.FindEventAt<PveFightResult>(pos);
                if (ind >= 0)
                {
                    var fight = (PveFightResult)this.Map.Path.Events[ind].Content;
                    return fight.FirstMonsterId;
                }
            }

            // бой с глобалом
            if (!(this.Map.Path.Status == PveStatus.Return || this.Map.Path.Position != pos))
            {
                // The fight stored in the map cell counts only when the ship is not returning and
                // this position is the path's current Position.
                var cell = this.Map[pos];
                var keyMonster = cell.Content as PveFight;
                if (keyMonster != null)
                {
                    return keyMonster.FirstMonsterId;
                }
            }

            return -1;
        }

        /// <summary>
        /// Scans forward from the cursor's event index and returns the index of the first event at
        /// pos whose content is of type T, or -1.
        /// </summary>
        public int FindEventAt<T>(Vector pos) where T : IPveEventContent
        {
            var pveEvents = this.Map.Path.Events;
            for (int i = this.Map.Path.Seen.GetEventIndex(); i < pveEvents.Count; i++)
            {
                var ev = pveEvents[i];
                if (ev.Position != pos)
                {
                    continue;
                }

                if (pveEvents[i].Content is T)
                {
                    return i;
                }
            }

            return -1;
        }

        public bool HasNewEvents(bool ignoreQuests = false)
        {
            // A negative cursor is treated as 0.
            var currentEventInd = Mathf.Max(0, this.Map.Path.Seen.GetEventIndex());
            var pveEvents = this.Map.Path.Events;
            if (currentEventInd >= pveEvents.Count)
            {
                return false;
            }

            if (!ignoreQuests)
            {
                return true;
            }

            // With ignoreQuests set, QuestTaken and QuestComplete events are skipped, so only
            // other content counts as new.
            for (int i = currentEventInd; i < pveEvents.Count; i++)
            {
                var content = pveEvents[i].Content;
                if (content is QuestTaken || content is QuestComplete)
                {
                    continue;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// An iterator: the event list is read only when enumeration starts, and it yields every
        /// event from the cursor to the end.
        /// </summary>
        public IEnumerable<PveEvent> GetNewEventsAll()
        {
            var pveEvents = this.Map.Path.Events;
            int from = this.GetNextEventIndex();
            if (from < 0)
            {
                yield break;
            }

            for (int i = from; i < pveEvents.Count; i++)
            {
                yield return pveEvents[i];
            }
        }

        /// <summary>
        /// True only when the pending event sits exactly where the seen cursor places the ship.
        /// </summary>
        public bool HasEventAtShipPosition()
        {
            var ev = this.CurrentEvent();
            if (ev == null)
            {
                return false;
            }

            return ev.Value.Position == this.GetPosition();
        }

        /// <summary> Вычисляет индекс ближайшего события в точке корабля. </summary>
        public int GetNextEventIndexAtShipPosition()
        {
            var pveEvents = this.Map.Path.Events;
            var seen = this.Map.Path.Seen;
            int eventInd = seen.GetEventIndex();
            if (eventInd < pveEvents.Count)
            {
                // An event whose position is not ahead on the path gets a negative offset. It is
                // logged, marked done (each marking sends a new seen path through the service),
                // and the next event is tried.
                int ind = this.FindPositionAtPath(pveEvents[eventInd].Position, ref seen);
                while (ind < 0 && eventInd < pveEvents.Count)
                {
                    Debug.LogWarning("[PVE] Skip event in past: " + pveEvents[eventInd]);
                    this.MarkEventAsDone(eventInd);
                    eventInd++;
                    if (eventInd < pveEvents.Count)
                    {
                        ind = this.FindPositionAtPath(pveEvents[eventInd].Position, ref seen);
                    }
                    else
                    {
                        ind = -1;
                    }
                }

                // Only an offset of 0, meaning the ship is at the event, returns the index. An
                // event still ahead returns -1.
                if (ind == 0)
                {
                    return eventInd;
                }
            }

            return -1;
        }

        /// <summary> Помечает событие как выполненное, перемеща к нему курсор просмотренных событий. </summary>
        public void MarkEventAsDone(int eventIndex)
        {
            // Negative indexes are ignored. Otherwise the cursor moves just past the event; for
            // example, finishing event 2 sets the cursor to 3.
            if (eventIndex >= 0)
            {
                var newSeen = this.Map.Path.Seen;
                newSeen.SetEventIndex(eventIndex + 1);
                this.Service.SetSeenPath(newSeen);
            }
        }

        /// <summary> Удаляет все события. </summary>
        public void ClearEvents()
        {
            // очистка старых
            if (this.Map.Path.Events.Count > 0)
            {
                // The service is called only when events exist, and the cursor is reset only when
                // it is not already 0, so no redundant update is sent.
                this.Service.ClearEvents(true);
            }

            var newSeen = this.Map.Path.Seen;
            if (newSeen.GetEventIndex() != 0)
            {
                newSeen.SetEventIndex(0);
                this.Service.SetSeenPath(newSeen);
            }
        }

        /// <summary>
        /// Returns how many points pos lies ahead of the cursor on the cursor's leg: 0 when the
        /// ship is there, positive when ahead, negative when behind or absent.
        /// </summary>
        private int FindPositionAtPath(Vector pos, ref SeenPath seen)
        {
            var points = this.GetSeenPoints(ref seen);
            int seenPointInd = seen.GetPointIndex();
            var posSeen = seenPointInd < points.Count ? points[seenPointInd] : this.Map.Path.Position;
            if (posSeen == pos)
            {
                return 0;
            }

            int ind = points.IndexOf(pos);
            // A position that is missing from the outbound leg but present on the return leg
            // counts as one step ahead while the cursor is still outbound.
            if (ind < 0 && !(seen.Return || this.Map.Path.Return.Count <= 0 || this.Map.Path.Return.IndexOf(pos) < 0))
            {
                return 1;
            }

            // For example, pos at index 7 with the cursor at 4 gives 3. An absent pos gives -1 - 4
            // = -5.
            return ind - seenPointInd;
        }

        /// <summary>
        /// Adds 10000 to return-leg indices so they rank above outbound ones in comparisons.
        /// </summary>
        private static int CalcIndexHash(bool returning, int index)
        {
            return !returning ? index : index + 10000;
        }
    }
}
