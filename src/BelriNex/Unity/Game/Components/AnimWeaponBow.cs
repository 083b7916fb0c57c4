/*
 * Extends the turret aim with bow-specific parts. A base gear spins according to which side of the
 * base the target lies on, two trunk cogwheels turn opposite ways, a piston is re-aimed at a
 * locator, and an inner muzzle slides to a per-mode offset. Setting Mode applies one
 * BowModeSettings entry, changing the pitch limits, muzzle offset and glass material. The first
 * settings applied snap the trunk, piston and muzzle into place instead of animating them.
 */
using Common.Nexus;
using UnityEngine;

namespace BelriNex.Unity.Game.Components {
    public class AnimWeaponBow : AnimWeapon {
        public Transform BaseGear;      // шестерня поворота основания (по оси Y)
        public Transform TrunkCogweelBody2; // вторая шестеренка с пистоном на 30-40 градусов наклона
        public Transform Piston;        // пистон
        public Transform PistonHoleLocator; // локатор найти ориентацию 
        public Transform InnerMuzzle; // штока для движения турели
        public float InnerMuzzleSpeed;
        public Renderer GlassRenderer;
        public BowModeSettings[] BowModes;
        public BowModeSettings DefaultBowSettings;

        Vector3 _innerMuzzleTargetPosition = Vector3.zero;
        bool _firstModeInited;

        /// <summary>
        /// -1 selects DefaultBowSettings. The setter does nothing when the value is unchanged, so
        /// assigning -1 first applies nothing.
        /// </summary>
        int _mode = -1;
        public int Mode {
            get { return _mode; }
            set {
                if (_mode != value) {
                    _mode = value;
                    UpdateMode();
                }
            }
        }

        public override void Update() {
            base.Update();

            if (InnerMuzzle != null) {
                // Moves at InnerMuzzleSpeed units per second, without the deltaTime*30 scaling the
                // base class uses.
                InnerMuzzle.localPosition = Vector3.MoveTowards(InnerMuzzle.localPosition, _innerMuzzleTargetPosition, InnerMuzzleSpeed * Time.deltaTime);
            }
        }

        protected override void RotateTrunkBody(Vector3 trunkDirEuler, float deltaTime) {
            {
                var trunkTarget = Quaternion.Euler(trunkDirEuler);
                if (Quaternion.Angle(TrunkBody.localRotation, trunkTarget) > 1) {
                    Rotating = true;
                    // Unlike the base version, this step does not multiply TrunkSpeed by
                    // SpeedCoeff.
                    TrunkBody.localRotation = Quaternion.RotateTowards(TrunkBody.localRotation, trunkTarget, TrunkSpeed * deltaTime);
                    // шестеренки
                    var speedSign = trunkDirEuler.x > 0 ? TrunkCogwheelSpeed : -TrunkCogwheelSpeed;
                    // The cogwheel direction follows the sign of the target pitch, not the
                    // direction of travel. The second wheel turns the opposite way.
                    if (TrunkCogwheelBody != null) {
                        TrunkCogwheelBody.Rotate(deltaTime * speedSign, 0, 0, Space.Self);
                    }
                    if (TrunkCogweelBody2 != null) {
                        TrunkCogweelBody2.Rotate(deltaTime * -speedSign, 0, 0, Space.Self);
                    }
                    UpdatePistonDirection();
                }
            }
        }

        protected override void UpdateBaseGears(float deltaTime, Vector3 baseDirAngles) {
            // шестеренки
            if (BaseGear != null) {
                // нормализуем угол для корректного положения по знаку
                var eulerDirAngle = baseDirAngles.y;
                // Yaw from eulerAngles is 0..360, so 270 becomes -90 and the gear spins backward
                // for targets on that side.
                if (eulerDirAngle > 180) {
                    eulerDirAngle -= 360;
                } else if (eulerDirAngle <= -180) {
                    eulerDirAngle += 360;
                }
                var speedSign = eulerDirAngle > 0 ? BaseSpeed : -BaseSpeed;
                BaseGear.Rotate(deltaTime * speedSign * SpeedCoeff, 0, 0, Space.Self);
            }
        }

        void UpdateMode() {
            BowModeSettings settings;
            if (_mode == -1) {
                settings = DefaultBowSettings;
            } else {
                // Out-of-range modes use the nearest entry. Mode 7 with three entries uses index
                // 2.
                var index = Mathf.Clamp(_mode, 0, BowModes.Length - 1);
                settings = BowModes[index];
            }
            if (settings != null) {
                TrunkMinAngle = settings.TrunkMinAngle;
                TrunkMaxAngle = settings.TrunkMaxAngle;

                // Default settings change only the pitch limits and leave the muzzle target and
                // glass material as they were. GlassRenderer must be set for any other mode.
                if (_mode != -1) {
                    _innerMuzzleTargetPosition.z = settings.InnerMuzzleOffset;
                    GlassRenderer.sharedMaterial = settings.GlassMaterial;
                }

                // Only the first settings applied snap the trunk to its minimum angle and place
                // the piston and muzzle at once. Later modes reach their targets through Update.
                if (!_firstModeInited) {
                    _firstModeInited = true;
                    RotateTrunkToMinAngle();
                    UpdatePistonDirection();
                    if (InnerMuzzle != null) {
                        InnerMuzzle.localPosition = _innerMuzzleTargetPosition;
                    }
                }
            }
        }

        void UpdatePistonDirection() {
            if (Piston != null) {
                // The piston is reset first, so the locator direction is measured in its
                // parent-aligned frame; its down axis is then turned onto that direction.
                // PistonHoleLocator must be set whenever Piston is.
                Piston.localRotation = Quaternion.identity;
                var posLocal = Piston.InverseTransformDirection(PistonHoleLocator.position - Piston.position);
                Piston.localRotation = Quaternion.FromToRotation(Vector3.down, posLocal);
            }
        }

        void RotateTrunkToMinAngle() {
            TrunkBody.localRotation = Quaternion.Euler(TrunkMinAngle, 0, 0);
        }
    }

    /// <summary>
    /// Serializable, so each mode's values can be set in the Unity inspector.
    /// </summary>
    [System.Serializable]
    public class BowModeSettings {
        public float TrunkMinAngle;
        public float TrunkMaxAngle;
        public float InnerMuzzleOffset;
        public Material GlassMaterial;
    }
}
