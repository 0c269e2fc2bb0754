using UnityEngine;

namespace Volleyball.Physics
{
    /// <summary>
    /// Arm poses shared by the physics code.
    /// </summary>
    public enum ArmPose { Idle, Left, Right, Jump }
}
