/*
 * Moves an obstacle unit around the home city grid once per tick. The unit heads along one of
 * eight directions, and each tick either advances Position to TargetPoint or, if the neighbouring
 * cell collides, turns and waits RotationCheckDelay milliseconds. At the city border it picks a
 * new face at random. Elsewhere it fans alternately to either side of the blocked face and forces
 * the move after more than 8 tries. Every 50–90 seconds it re-aims towards the HQ centre, and
 * nothing moves while the owner's collect is in progress.
 */
using Common.Geometry;
using BelriNex.Model.User;
using BelriNex.Unity.Game.Islands;
using BelriNex.Unity.Game.Ui.Home;
using Unity.Utils;
using UnityEngine;

namespace BelriNex.Unity.Game.Components.Home
{
    public class ObstacleHomeControllerComponent : ITickComponent
    {
        public readonly UnitObstacleAtHome Unit;
        private readonly UnitsHomeAnimation _unitsAnimation;

        /// <summary>
        /// Milliseconds left before the next move attempt, set after each turn. The unit stands
        /// still while this is above zero.
        /// </summary>
        private int _rotationTimeLeft;
        private UnitsHomeAnimation.ObstacleCollidionData _collisionData;
        /// <summary>
        /// Counts successful moves since the last collision, so the first collision after a run
        /// picks its side from the collision data.
        /// </summary>
        private int _driftTicksCount;

        private const int RotationCheckDelay = 200;

        public ObstacleHomeControllerComponent(UnitObstacleAtHome unit, UnitsHomeAnimation unitsAnimation)
        {
            Unit = unit;
            _unitsAnimation = unitsAnimation;
            SetRandomFace(true);
            SetBackToHqTime();
            // The first target is one ModelSpeed step along the chosen face.
            Unit.TargetPoint = Unit.Position + Faces[_currentFaceIndex].Norm(Unit.ModelSpeed);
        }

        private void SetBackToHqTime()
        {
            // Random.Range on ints excludes the upper bound, so this gives 50000–90000 ms.
            _backToHQTimeLeft = Random.Range(50000, 90001);
        }

        public void Tick()
        {
            // This is stored on every tick, including paused ones, so PrevPosition equals Position
            // whenever the unit does not move.
            Unit.PrevPosition = Unit.Position;
            if (ObstacleUtils.InCollectProgress(Unit.Owner))
            {
                return;
            }

            if (_rotationTimeLeft <= 0)
            {
                // This timer counts down only on ticks where the turn delay has run out.
                if (_backToHQTimeLeft <= 0)
                {
                    SetRandomFace(true);
                    SetBackToHqTime();
                }
                else
                {
                    _backToHQTimeLeft -= Share.Tick.TickMilliseconds;
                }

                FVector targetPos;
                FVector origin = Unit.Position;
                // Collision is checked for the whole neighbouring cell, while the actual move is
                // only a ModelSpeed step.
                targetPos = FVector.CellCenter(origin.XInt + Faces[_currentFaceIndex].XInt,
                    Unit.Position.YInt + Faces[_currentFaceIndex].YInt);

                if (_unitsAnimation != null &&
                    _unitsAnimation.DoesObstacleCollide(Unit.Owner, targetPos, Unit.Position, 1, ref _collisionData))
                {
                    if (_collisionData.CityBorder)
                    {
                        SetRandomFace(Random.value > 0.5f);
                        _rotationTimeLeft = RotationCheckDelay;
                    }
                    else if (_tries > 8)
                    {
                        Unit.Position = Unit.TargetPoint;
                    }
                    else
                    {
                        // The first collision turns away from the hit side. Later ones grow the
                        // increment and flip the side, so faces go +1, -1, +2, -2 relative to the
                        // blocked one. With side 1, from face 3 the sequence is 4, 2, 5, 1.
                        if (_driftTicksCount > 0)
                        {
                            _driftTicksCount = 0;
                            _lastCollisionSide = _collisionData.Side >= 0 ? -1 : 1;
                        }
                        else
                        {
                            _nextFaceIncrement = (_nextFaceIncrement + 1) % Faces.Length;
                            _lastCollisionSide = -_lastCollisionSide;
                        }
                        _tries++;
                        SetFaceIndex(_currentFaceIndex + _lastCollisionSide * _nextFaceIncrement);
                        _rotationTimeLeft = RotationCheckDelay;
                    }
                }
                else
                {
                    // A free cell resets the fan-out and counts one more drift tick.
                    _nextFaceIncrement = 1;
                    _tries = 0;
                    _driftTicksCount++;
                    Unit.Position = Unit.TargetPoint;
                }
                // The next target is recomputed from whichever face was decided above.
                Unit.TargetPoint = Unit.Position + Faces[_currentFaceIndex].Norm(Unit.ModelSpeed);
            }
            else
            {
                _rotationTimeLeft -= Share.Tick.TickMilliseconds;
            }
        }

        private void SetRandomFace(bool lookToCityCenter = false)
        {
            if (lookToCityCenter)
            {
                int min, max;

                // Maps the quadrant of the HQ centre to three faces spanning it. For example, a
                // centre towards +X and +Y gives indices 2..4, which are (0,1), (1,1) and (1,0).
                // Index 8 wraps to 0 in SetFaceIndex.
                FVector cityCenterPosition = _unitsAnimation.GetHqCenter();
                FVector vectorToCenter = cityCenterPosition - Unit.Position;
                if (vectorToCenter.X > 0)
                {
                    if (vectorToCenter.Y > 0)
                    {
                        min = 2;
                        max = 4;
                    }
                    else
                    {
                        min = 4;
                        max = 6;
                    }
                }
                else
                {
                    if (vectorToCenter.Y > 0)
                    {
                        min = 0;
                        max = 2;
                    }
                    else
                    {
                        min = 6;
                        max = 8;
                    }
                }
                SetFaceIndex(Random.Range(min, max + 1)); //max включительно
            }
            else
            {
                SetFaceIndex(Random.Range(0, Faces.Length));
            }
        }

        private void SetFaceIndex(int value)
        {
            if (_currentFaceIndex != value)
            {
                _currentFaceIndex = value;
                // Wraps by a single length, which covers -8..15. Callers pass 0..8 or the current
                // index plus or minus at most 7.
                if (_currentFaceIndex >= Faces.Length)
                {
                    _currentFaceIndex -= Faces.Length;
                }
                else if (_currentFaceIndex < 0)
                {
                    _currentFaceIndex = Faces.Length + _currentFaceIndex; //minus sign
                }
            }
        }

        /// <summary>
        /// Adjacent entries are 45 degrees apart, and index 7 neighbours index 0.
        /// </summary>
        private static readonly FVector[] Faces =
        {
            new FVector(-1f, 0f),
            new FVector(-1f, 1f),
            new FVector(0f, 1f),
            new FVector(1f, 1f),
            new FVector(1f, 0f),
            new FVector(1f, -1f),
            new FVector(0f, -1f),
            new FVector(-1f, -1f),
        };

        private int _currentFaceIndex;
        private int _backToHQTimeLeft;
        private int _tries;
        private int _nextFaceIncrement = 1;
        private int _lastCollisionSide = 1;
    }

}
