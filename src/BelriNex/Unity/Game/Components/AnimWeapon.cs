/*
 * Aims a turret at a target position supplied as a function, which is read again every frame.
 * Update turns the base about Y toward the target, then tilts the trunk in pitch. Both turns are
 * limited per frame by speeds scaled by SpeedCoeff. Subclasses hook in through UpdateBaseGears,
 * called while the base is still turning, and through RotateTrunkBody. InitTarget snaps the base
 * instantly instead of turning it.
 */
using Common.Nexus;
using BelriNex.Unity.Game.Ui.Battle;
using Unity.Utils;
using UnityEngine;

namespace BelriNex.Unity.Game.Components {
    /// <summary>
    /// анимация наведения орудия (основание и ствол) на цель
    /// </summary>
    public class AnimWeapon : MonoBehaviour, ITurretController {
        [Space(5)]
        [Header("Основание")]
        public Transform BaseBody;
        public bool BaseInverseDirection;

        [Space(5)]
        [Header("Ствол")]
        public Transform TrunkBody;
        public bool TrunkInverseDirection;
        public bool ItsCatapult;
        [Header("Шестеренка поднятия ствола")]
        public Transform TrunkCogwheelBody;

        public float BaseSpeed = 10;    // анимация разворота основания
        public float TrunkMinAngle = -30;       // Минимальный угол  ствола  (в градусах)
        public float TrunkMaxAngle = 30;        //  Максимальный угол  ствола  (в градусах)
        public float TrunkSpeed = 1;           // анимация разворота ствола
        public float TrunkCogwheelSpeed = 4; // анимация поворота колеса при ходе ствола

        /// <summary>
        /// The function is called every frame, so a moving target is followed. While it is null, no
        /// aiming happens.
        /// </summary>
        System.Func<Vector3> _targetCoordinate;
        /// <summary>
        /// Kept only for inspection in a debugger.
        /// </summary>
        Vector3 _direction;
        /// <summary>
        /// Multiplies BaseSpeed and TrunkSpeed. ScaleSpeed sets it.
        /// </summary>
        protected float SpeedCoeff = 1f;


        public void InitTarget(Vector3 targetPos) {
            if (BaseBody == null) {
                // разрешаю так быть для курганов, для автомата и мортиры не разрешено
                if (Share.IsDebug || Share.IsPre) {
                    Debug.LogError("Undefined BaseBody at "+gameObject.FullName(), gameObject);
                } else {
                    Debug.LogWarning("Undefined BaseBody at "+gameObject.FullName(), gameObject);
                }
                return;
            }
            var direction = !BaseInverseDirection ? targetPos - BaseBody.position : BaseBody.position - targetPos;
            // Zeroing Y keeps only the yaw, so the base never tilts toward a raised or lowered
            // target.
            direction.y = 0;
            BaseBody.rotation = Quaternion.LookRotation(direction);
        }

        public void SetTarget(System.Func<Vector3> targetCoordinate) {
            _targetCoordinate = targetCoordinate;
        }

        public virtual void OnTargetChanged() {
        }

        public void ScaleSpeed(float scale) {
            SpeedCoeff = scale;
        }

        /// <summary>
        /// true - вращается, false - нет
        /// </summary>
        public bool Rotating { get; protected set; }

        public virtual void Update() {
            if (_targetCoordinate != null && BaseBody != null) {
                // Speeds are in degrees per thirtieth of a second. At 60 fps deltaTime is about
                // 0.0167, giving 0.5, so a BaseSpeed of 10 turns about 5 degrees per frame.
                var deltaTime = Time.deltaTime*30;
                Vector3 direction = _targetCoordinate();

                //// изменим угол разворота основания - ИСТИННОЕ положение 
                var eulerDirAngle = Quaternion.LookRotation(BaseBody.parent.InverseTransformDirection(!BaseInverseDirection
                    ? direction - BaseBody.position
                    : BaseBody.position - direction)).eulerAngles;
                // The direction is converted into the parent's space so it can be compared with
                // localRotation, and only its yaw is kept.
                var targRotation = Quaternion.Euler(0, eulerDirAngle.y, 0);
                BaseBody.localRotation = Quaternion.RotateTowards(BaseBody.localRotation, targRotation, BaseSpeed * SpeedCoeff * deltaTime);
                // The 1 degree tolerance clears the turning flag before an exact match.
                // RotateTrunkBody may set it back to true in the same frame.
                Rotating = Quaternion.Angle(BaseBody.localRotation, targRotation) > 1;

                // анимация шестеренок и колес  основания
                if (Rotating) {
                    UpdateBaseGears(deltaTime, eulerDirAngle);
                }

                // Корректировки для наклона ствола для попадания
                if (!TrunkSpeed.Equals(0)) {
                    // Вычислим отклонение ствола
                    var trunkDirEuler = TrunkBody.localRotation.eulerAngles;
                    // A TrunkSpeed of zero skips all pitch work; otherwise TrunkBody must be
                    // assigned. For a catapult, the pitch is the mortar parabola angle for the
                    // trunk position and target, passed with TrunkMinAngle and TrunkMaxAngle
                    // through MathUtils.Clamp.
                    if (ItsCatapult) {
                        // только вверх и углом к мишени
                        var catapultAngle = BattleModelBulletsFactory.MortarParabolaAngle(TrunkBody.position, direction);
                        trunkDirEuler.x = MathUtils.Clamp(catapultAngle, TrunkMinAngle, TrunkMaxAngle);
                    } else {
                        // найдем направление в геометрический пространствах

                        Vector3 trunkTargetDirection = !TrunkInverseDirection ? direction - TrunkBody.position : TrunkBody.position - direction;

                        // вычислим направление ствола
                        Vector3 localTrunkDirection = TrunkBody.InverseTransformDirection(!TrunkInverseDirection ? Vector3.forward : Vector3.back);

                        var diff = localTrunkDirection - trunkTargetDirection.normalized;
                        // When the difference is tiny, the trunk keeps its current X angle.
                        if (diff.sqrMagnitude > 0.001f) {
                            _direction = trunkTargetDirection; // для дебаггера

                            // Для корректного угла 
                            var prevLocalRotation = TrunkBody.localRotation;
                            // Resetting to identity measures the target angle in the trunk's
                            // unrotated frame, so the result is an absolute local pitch. The old
                            // rotation is restored before the trunk turns.
                            TrunkBody.localRotation = Quaternion.identity;

                            var eulerTrunkAngles = Quaternion.LookRotation(TrunkBody.InverseTransformDirection(_direction)).eulerAngles;
                            // такая кривая арифметика,
                            // т.к. при угле < 0, когда beit становит > 180, значения переворачиваются (после -360) 
                            var angleX = eulerTrunkAngles.x;
                            // eulerAngles returns 0..360, so a slight downward aim reads as, for
                            // example, 350. Mapping it to -10 lets the clamp to -30..30 keep it,
                            // where it would otherwise be forced to 30.
                            if (angleX > 180) {
                                angleX -= 360;
                            } else if (angleX <= -180) {
                                angleX += 360;
                            }

                            trunkDirEuler.x = Mathf.Clamp(angleX, TrunkMinAngle, TrunkMaxAngle);
                            // Восстановим значения
                            TrunkBody.localRotation = prevLocalRotation;
                        }
                    }

                    RotateTrunkBody(trunkDirEuler, deltaTime);
                }
            }
        }

        protected virtual void RotateTrunkBody(Vector3 trunkDirEuler, float deltaTime) {
            var trunkTarget = Quaternion.Euler(trunkDirEuler);
            // Turns at most TrunkSpeed times SpeedCoeff times deltaTime degrees per frame and
            // stops within 1 degree. The cogwheel always spins the same way, whichever direction
            // the trunk tilts.
            if (Quaternion.Angle(TrunkBody.localRotation, trunkTarget) > 1) {
                Rotating = true;
                TrunkBody.localRotation = Quaternion.RotateTowards(TrunkBody.localRotation, trunkTarget, TrunkSpeed * SpeedCoeff * deltaTime);
                if (TrunkCogwheelBody != null) {
                    TrunkCogwheelBody.Rotate(deltaTime * TrunkCogwheelSpeed, 0, 0, Space.Self);
                }
            }
        }

        /// <summary>
        /// Empty hook for subclasses that turn base gears. It receives the target's full euler
        /// angles.
        /// </summary>
        protected virtual void UpdateBaseGears(float deltaTime, Vector3 baseDirAngles) {
            // нужно переопределить
        }
    }
}
