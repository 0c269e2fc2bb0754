using UnityEngine;

namespace Volleyball.Physics
{
    /// <summary>
    /// Poses and sides shared by the physics code.
    /// </summary>
    public enum ArmPose { Idle, Left, Right, Jump }
}
