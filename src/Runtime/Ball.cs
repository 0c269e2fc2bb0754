/*
 * Holds the ball's state and shows it. Tick applies gravity and then the net. Arm hits are
 * resolved by the runner, which writes the result back through SetState, and LateUpdate copies the
 * position to the transform while keeping its z.
 */
using UnityEngine;
using Volleyball.Physics;

namespace Volleyball.Runtime
{
    public class Ball : MonoBehaviour
    {
        [SerializeField] private PhysicsConfig config;
        [SerializeField] private Vector2 initialPosition = new(0f, 5f);
        [SerializeField] private Vector2 initialVelocity = Vector2.zero;

        public BallState State { get; private set; }
        public PhysicsConfig Config => config;

        private void Awake()
        {
            // MatchController.Start later replaces this with the serve position through ResetTo.
            State = new BallState(initialPosition, initialVelocity);
        }

        public void Tick(float dt)
        {
            State = BallPhysics.Step(State, config, dt);
            State = NetCollision.Resolve(State, config);
        }

        public void ResetTo(Vector2 position, Vector2 velocity)
        {
            State = new BallState(position, velocity);
        }

        public void SetState(BallState state)
        {
            State = state;
        }

        private void LateUpdate()
        {
            var t = transform;
            t.position = new Vector3(State.Position.x, State.Position.y, t.position.z);
        }
    }
}
