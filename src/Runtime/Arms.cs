/*
 * Keeps one slime's arm up to date and draws it. Tick rebuilds the pose and segment from the
 * slime's current state and input, so it must run after that slime's Tick. ResolveCollisionWith
 * then tests a ball against that arm, and LateUpdate copies the arm's ends into a two-point
 * world-space line.
 */
using UnityEngine;
using Volleyball.Physics;

namespace Volleyball.Runtime
{
    [RequireComponent(typeof(LineRenderer))]
    public class Arms : MonoBehaviour
    {
        [SerializeField] private Slime slime;
        [SerializeField] private PhysicsConfig config;

        private LineRenderer line;
        public ArmState CurrentArm { get; private set; }
        public ArmPose CurrentPose { get; private set; }

        private void Awake()
        {
            line = GetComponent<LineRenderer>();
            line.positionCount = 2;
            line.useWorldSpace = true;
            // config must be assigned before Awake reads armThickness for the line width.
            line.startWidth = config.armThickness;
            line.endWidth = config.armThickness;
        }

        public void Tick()
        {
            CurrentPose = ArmState.ChoosePose(slime.State, slime.LastInput);
            CurrentArm = ArmState.Build(slime.State, slime.Side, CurrentPose, config);
        }

        public BallState ResolveCollisionWith(BallState ball)
        {
            return ArmCollision.Resolve(ball, CurrentArm, config);
        }

        private void LateUpdate()
        {
            line.SetPosition(0, new Vector3(CurrentArm.Origin.x, CurrentArm.Origin.y, 0f));
            line.SetPosition(1, new Vector3(CurrentArm.Tip.x, CurrentArm.Tip.y, 0f));
        }
    }
}
