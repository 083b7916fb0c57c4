/*
 * Turns a one-finger touch into repeated weapon shots. TouchDown schedules the first shot 0.15
 * seconds later on unscaled time. Update fires whenever the scheduled time is reached, and each
 * shot schedules the next. TouchUp ends the touch and stops the schedule.
 */
using System;
using BelriNex.Model.Battle;
using BelriNex.Model.Types;
using Unity.GameEngine;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui.Battle
{
    public class FireWeapon : ISingleFingerInput
    {
        public FireWeapon(int index, WeaponType weaponType, int weaponId, Func<int, Vector2, bool> fireWeapon,
            float firstSpawnPause, bool single)
        {
            _weaponType = weaponType;
            _fireWeapon = fireWeapon;
            _index = index;
            _weaponId = weaponId;
            _firstSpawnPause = firstSpawnPause;
            _single = single;
        }

        private Vector2 _position;
        private readonly Func<int, Vector2, bool> _fireWeapon;
        private int _fired;
        private float _fireTime;
        private readonly int _index;
        private readonly WeaponType _weaponType;
        private readonly int _weaponId;
        private bool _cancelled;
        private readonly float _firstSpawnPause;
        private readonly bool _single;

        private void Fire()
        {
            _fired++;
            // The flag only ever accumulates: a refused shot or a single-shot weapon stops all
            // later automatic shots and makes TouchDown and TouchMove return false.
            _cancelled |= !_fireWeapon(_index, _position) || _single;
            // SpawnPause is divided by 1000, so a value of 250 schedules the next shot 0.25
            // seconds later. The first shot uses _firstSpawnPause instead when it is positive.
            var timer = _fired == 1 && _firstSpawnPause > 0 ? _firstSpawnPause : BelriNex.Model.Battle.Battle.SpawnPause(_weaponType, _weaponId, _fired) / 1000f;
            _fireTime = Time.unscaledTime + timer;
        }

        public bool TouchDown(Vector2 position)
        {
            _position = position;
            _fired = 0;
            _fireTime = Time.unscaledTime + 0.15f;
            return !_cancelled;
        }

        public bool TouchMove(Vector2 position)
        {
            _position = position;
            return !_cancelled;
        }

        public bool TouchUp(Vector2 position)
        {
            Fire(position);
            return false;
        }

        public void Fire(Vector2 position)
        {
            // A tap released before the first scheduled shot still fires once, at the release
            // position. This path ignores the callback result and leaves _cancelled unchanged.
            if (_fired == 0)
                _fireWeapon(_index, position);
            _fireTime = 0;
        }

        public void Update()
        {
            if (!_cancelled && _fireTime > 0 && _fireTime <= Time.unscaledTime)
                Fire();
        }
    }
}
