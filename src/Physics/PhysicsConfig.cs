/*
 * Editor asset holding the tuning values that the physics and match code read. The static physics
 * methods take it as a parameter, so one asset drives the ball, slimes, arms, net and round flow.
 */
using UnityEngine;

namespace Volleyball.Physics
{
    [CreateAssetMenu(fileName = "PhysicsConfig", menuName = "Volleyball/PhysicsConfig")]
    public class PhysicsConfig : ScriptableObject
    {
        [Header("Net")]
        [Tooltip("X-координата центра сетки (у центра поля = 0)")]
        public float netCenterX = 0f;

        [Header("Ball")]
        [Tooltip("Ускорение свободного падения мяча, units/s^2 (отрицательное = вниз)")]
        public float ballGravity = -20f;
        [Tooltip("Множитель скорости после отскока от пола (0..1) — legacy, в M2 не используется")]
        [Range(0f, 1f)] public float ballBounceDamping = 0.85f;
        [Tooltip("Радиус мяча в юнитах")]
        public float ballRadius = 0.5f;

        [Header("Slime")]
        [Tooltip("Ускорение свободного падения слайма, units/s^2")]
        public float slimeGravity = -30f;
        [Tooltip("Вертикальная скорость слайма при прыжке, units/s")]
        public float slimeJumpVelocity = 12f;
        [Tooltip("Горизонтальная скорость слайма при движении, units/s")]
        public float slimeMoveSpeed = 8f;
        /// <summary>
        /// ArmState.Build places the arm's shoulder at half this height above the slime's position.
        /// </summary>
        [Tooltip("Высота слайма в юнитах (для проверки касания пола)")]
        public float slimeHeight = 2f;

        [Header("World")]
        [Tooltip("Y-координата уровня пола (низ мяча/слайма касается пола на этой высоте)")]
        public float groundY = -8f;
        [Tooltip("Левая граница поля (внешний край)")]
        public float boundsLeft = -10f;
        [Tooltip("Правая граница поля (внешний край)")]
        public float boundsRight = 10f;
        /// <summary>
        /// SaveZone compares the ball's center, not its bottom, against this.
        /// </summary>
        [Tooltip("Y-координата низа экрана — ниже неё мяч считается упавшим")]
        public float screenBottomY = -11f;
        [Tooltip("Полуширина сетки в юнитах (визуально и для коллизий)")]
        public float netHalfWidth = 0.15f;
        [Tooltip("Высота сетки в юнитах (верхний край относительно groundY)")]
        public float netHeight = 4f;

        [Header("Arms")]
        [Tooltip("Длина руки от центра слайма до кончика, юниты")]
        public float armLength = 1.5f;
        [Tooltip("Толщина руки для проверки коллизии с мячом, юниты")]
        public float armThickness = 0.3f;
        [Tooltip("Множитель скорости мяча после отскока от руки — 1.0 = упругий")]
        [Range(0.5f, 1.5f)]
        public float armBounceRestitution = 1f;
        [Tooltip("Насколько скорость слайма передаётся мячу при отбивании (0..1)")]
        [Range(0f, 1f)]
        public float armSlimeVelocityTransfer = 0.7f;

        [Header("Round")]
        [Tooltip("Стартовая X-координата слайма-слева при ресете")]
        public float slimeLeftStartX = -5f;
        [Tooltip("Стартовая X-координата слайма-справа при ресете")]
        public float slimeRightStartX = 5f;
        [Tooltip("Стартовая Y-координата мяча при подаче (над победителем прошлого раунда)")]
        public float ballServeY = 6f;
        [Tooltip("Длительность hop-анимации свапа сторон, секунды")]
        public float sideSwapDurationSec = 0.8f;
        [Tooltip("Высота дуги hop-анимации (пиковая Y над groundY), юниты")]
        public float sideSwapArcHeight = 5f;
    }
}
