/*
 * Holds one slime's state, collects its input from two input actions and shows it. Tick, which the
 * runner calls on each fixed step, turns the move axis and any queued jump into LastInput and then
 * steps the physics unless frozen. OverridePosition and SetSide let the match place the slime and
 * change its bounds.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using Volleyball.Physics;

namespace Volleyball.Runtime
{
    public class Slime : MonoBehaviour
    {
        [SerializeField] private PhysicsConfig config;
        [SerializeField] private Vector2 initialPosition = new(-5f, -8f);
        [SerializeField] private PlayerSide side;
        [SerializeField] private InputActionReference moveAction;
        [SerializeField] private InputActionReference jumpAction;

        /// <summary>
        /// Set by the jump callback, which can fire between fixed steps, and cleared by the next
        /// Tick.
        /// </summary>
        private bool jumpQueued;
        private bool physicsFrozen;

        public SlimeState State { get; private set; }
        public PlayerSide Side => side;
        public SlimeInput LastInput { get; private set; }

        private void Awake()
        {
            State = new SlimeState(initialPosition, Vector2.zero, false);
        }

        private void OnEnable()
        {
            if (moveAction != null) moveAction.action.Enable();
            if (jumpAction != null)
            {
                jumpAction.action.Enable();
                jumpAction.action.performed += OnJumpPerformed;
            }
        }

        private void OnDisable()
        {
            if (moveAction != null) moveAction.action.Disable();
            if (jumpAction != null)
            {
                jumpAction.action.performed -= OnJumpPerformed;
                jumpAction.action.Disable();
            }
        }

        private void OnJumpPerformed(InputAction.CallbackContext ctx)
        {
            jumpQueued = true;
        }

        public void Tick(float dt)
        {
            var input = moveAction != null ? moveAction.action.ReadValue<float>() : 0f;

            LastInput = new SlimeInput(input, jumpQueued);
            // The queued jump is cleared even when the slime is airborne and cannot use it, so a
            // press is not held over to a later step.
            jumpQueued = false;

            // When frozen, input is still recorded, so the arm pose keeps following it.
            if (physicsFrozen) return;

            State = SlimePhysics.Step(State, LastInput, config, side, dt);
        }

        public void OverridePosition(Vector2 position)
        {
            // Velocity is zeroed, and a small tolerance counts a slime placed at groundY as
            // grounded, so it can jump right after a serve.
            State = new SlimeState(position, Vector2.zero,
                isGrounded: position.y <= config.groundY + 0.0001f);
        }

        public void SetSide(PlayerSide newSide)
        {
            side = newSide;
        }

        public void SetPhysicsFrozen(bool frozen)
        {
            physicsFrozen = frozen;
        }

        private void LateUpdate()
        {
            var t = transform;
            t.position = new Vector3(State.Position.x, State.Position.y, t.position.z);
        }
    }
}
