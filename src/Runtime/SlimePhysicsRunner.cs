/*
 * Drives the whole game at a fixed step in FixedUpdate, with Unity's 2D physics set to script mode
 * and the fixed timestep set to fixedDeltaTime. Balls, slimes and arms are gathered once in Awake,
 * active ones only, so any added later are not ticked. Each step runs the match, slimes, arms,
 * balls, arm collisions and miss checks in that order.
 */
using System.Collections.Generic;
using UnityEngine;
using Volleyball.Physics;

namespace Volleyball.Runtime
{
    [DefaultExecutionOrder(-1000)]
    public class SlimePhysicsRunner : MonoBehaviour
    {
        [SerializeField] private float fixedDeltaTime = 1f / 120f;
        [SerializeField] private MatchController match;

        private readonly List<Ball> balls = new();
        private readonly List<Slime> slimes = new();
        private readonly List<Arms> arms = new();

        private void Awake()
        {
            Physics2D.simulationMode = SimulationMode2D.Script;
            Time.fixedDeltaTime = fixedDeltaTime;
            balls.AddRange(FindObjectsByType<Ball>(FindObjectsInactive.Exclude, FindObjectsSortMode.None));
            slimes.AddRange(FindObjectsByType<Slime>(FindObjectsInactive.Exclude, FindObjectsSortMode.None));
            arms.AddRange(FindObjectsByType<Arms>(FindObjectsInactive.Exclude, FindObjectsSortMode.None));
        }

        private void FixedUpdate()
        {
            var dt = Time.fixedDeltaTime;

            if (match != null) match.Tick(dt);

            var swapping = match != null && match.CurrentState == MatchController.State.SwappingSides;
            // Freezing is read after match.Tick, so slimes are frozen during the hop and released
            // on the step where the swap finishes.
            for (var i = 0; i < slimes.Count; i++) slimes[i].SetPhysicsFrozen(swapping);

            for (var i = 0; i < slimes.Count; i++) slimes[i].Tick(dt);
            for (var i = 0; i < arms.Count; i++) arms[i].Tick();
            for (var i = 0; i < balls.Count; i++) balls[i].Tick(dt);

            for (var i = 0; i < balls.Count; i++)
            {
                var ball = balls[i];
                var ballState = ball.State;
                // Each arm gets the output of the previous one, so a ball touching two arms is
                // resolved against both in list order.
                for (var j = 0; j < arms.Count; j++)
                    ballState = arms[j].ResolveCollisionWith(ballState);
                ball.SetState(ballState);

                if (match != null)
                {
                    var miss = SaveZone.CheckMiss(ball.State, ball.Config);
                    if (miss.IsMiss)
                        match.NotifyMiss(miss.MissedSide);
                }
            }
        }
    }
}
