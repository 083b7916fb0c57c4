/*
 * Positions and orients a flying obstacle's model in the home scene. Tick reads the unit's
 * previous and current model positions and takes a facing from their horizontal difference.
 * Update, called per frame, blends between those two positions by the tick progress and adds a
 * sinusoidal height bob. It then turns the model toward that facing plus a wiggle. The constructor
 * places the model at the unit's position first, so the first frames have valid endpoints.
 */
using UnityEngine;
using Common.Geometry;
using BelriNex.Unity.Game.Ui.Battle;
using Unity.Utils;

namespace BelriNex.Unity.Game.Components.Home
{

    public class FlyingObstaclePositionAndRotationComponent : ITickComponent
    {
        // CONSTS
        protected const float WiggleSpeed = 1f;
        protected const float TreeMaxHeight = 2f;
        // FIELDS
        public readonly UnitObstacleAtHome Unit;
        readonly Transform _modelTransform;
        readonly ConfigGraphics.BattleUnitConfig _config;
        readonly float _flyHeight;
        float _wiggleTime;
        Vector3 _nextPosition;
        Vector3 _prevPosition;
        Quaternion _nextRotation;
        Vector3 _face;
        int _updates;


        // PUBLIC METHODS
        public FlyingObstaclePositionAndRotationComponent(GameObject obj, UnitObstacleAtHome unit, ConfigGraphics.BattleUnitConfig config)
        {
            Unit = unit;
            _config = config;

            _modelTransform = obj.transform;
            // Each obstacle gets a random base height in MinY..MaxY and a random wiggle phase in
            // 0..2π, so neighbours do not bob in step.
            _flyHeight = Random.Range(config.MinY, config.MaxY);
            _wiggleTime = Random.value * 2 * Mathf.PI;
            FVector direction = unit.TargetPoint - unit.Position;
            if(direction == FVector.Zero)
                direction = FVector.One;
            _face = new Vector3(direction.X.ToFloat(), 0, direction.Y.ToFloat());

            _modelTransform.position = _nextPosition = _prevPosition = SetUnitHeight(View.Model2View(Unit.Position));
            _modelTransform.rotation = _nextRotation = Quaternion.LookRotation(_face);
            _updates = 0;
        }

        public bool AtPoint(Vector3 position)
        {
            Vector3 p = _modelTransform.position - position;
            p.y = 0;
            // Only horizontal distance counts: an offset of (0.3, 5, 0.4) with radius 0.5 gives
            // 0.09 + 0.16 = 0.25, which passes.
            return p.sqrMagnitude <= _config.UnitRadius * _config.UnitRadius;
        }

        public void Update()
        {
            _wiggleTime += Time.deltaTime;
            _modelTransform.position = SetUnitHeight(Vector3.Lerp(_prevPosition, _nextPosition, Share.Tick.CurrentTickProgress));
            Quaternion r = _nextRotation * Quaternion.Euler(_config.WiggleRotX * Mathf.Sin(_wiggleTime * WiggleSpeed * 0.9f), 0,
                            _config.WiggleRotZ * Mathf.Sin(_wiggleTime * WiggleSpeed * 1.1f));
            _modelTransform.rotation = Quaternion.RotateTowards(_modelTransform.rotation, r,
                _updates >= 3 ? _config.RotateSpeed * Time.deltaTime : 10000);
            ++_updates;
        }

        public void Tick()
        {
            _prevPosition = View.Model2View(Unit.PrevPosition);
            _nextPosition = View.Model2View(Unit.Position);
            Vector3 delta = Vector3.zero;
            // With RotateSpeed zero or less the delta stays zero, so the facing keeps the
            // constructor's value.
            if (_config.RotateSpeed > 0)
                delta = _nextPosition - _prevPosition;
            delta.y = 0;
            // Moves shorter than 0.01 units keep the old facing, so a standing unit keeps its
            // direction.
            if (delta.sqrMagnitude > 0.0001f)
                _face = delta;
            _nextRotation = Quaternion.LookRotation(_face);
        }


        // PROTECTED METHODS
        protected Vector3 SetUnitHeight(Vector3 pos)
        {
            pos.y = _flyHeight + _config.WiggleHeight * Mathf.Sin(_wiggleTime * WiggleSpeed);

            return pos;
        }
    }

}
