/*
 * Builds a slime's visuals once and then mirrors a SlimeSim onto them on each Sync call. Create
 * makes the GameObject, adds this component and calls Build, which creates a dome child and two
 * arm children that share one capsule mesh. Sync can only run after Build, because the child
 * transforms are null until then. Sync moves the root, scales the dome by Squish, and switches the
 * arms on or off from GameConfig.ArmsEnabled before posing them from the sim's ArmGeometry.
 * SetColor rebuilds both meshes and destroys the ones it replaces.
 */
using UnityEngine;

namespace Volleyball.Game
{
    // Slime body: a solid dome mesh plus two arm capsules. The root follows
    // the simulated position; the dome carries the squash/stretch.
    public class SlimeView : MonoBehaviour
    {
        private Transform _dome;
        private Transform _armL;
        private Transform _armR;
        private Color _color;

        /// <summary>
        /// Uses the same 24% of SLIME_W pixels that Build passes to BuildArmCapsule, so the arm's
        /// placement and its mesh length agree.
        /// </summary>
        private static float ArmLengthWorld { get { return PixelSpace.Len(GameConfig.SLIME_W * 0.24f); } }
        private static float ArmRadiusWorld { get { return PixelSpace.Len(ArmThicknessPx * 0.5f); } }
        /// <summary>
        /// Takes 34% of SLIME_H, truncates it to an int and floors it at 6; for example, a height
        /// of 40 gives 13.6, which becomes 13.
        /// </summary>
        private static float ArmThicknessPx { get { return Mathf.Max(6, (int)(GameConfig.SLIME_H * 0.34f)); } }

        public static SlimeView Create(string name, Transform parent, Color color)
        {
            var g = new GameObject(name);
            // With a null parent the object stays at the scene root; passing false keeps its local
            // transform values as set rather than preserving world position.
            if (parent != null) g.transform.SetParent(parent, false);
            var view = g.AddComponent<SlimeView>();
            view.Build(color);
            return view;
        }

        private void Build(Color color)
        {
            _color = color;

            // The dome casts shadows; the arms are kept out of the shadow pass.
            var domeMesh = MeshShapes.BuildSlimeDome(color);
            _dome = GameMaterials.NewMeshObject("Dome", transform, domeMesh, 0, MeshStyle.Solid).transform;
            _dome.localPosition = Vector3.zero;

            // Both arms share one capsule mesh.
            var armMesh = MeshShapes.BuildArmCapsule(color, GameConfig.SLIME_W * 0.24f,
                ArmThicknessPx, 6);
            _armL = GameMaterials.NewMeshObject("ArmL", transform, armMesh, 0, MeshStyle.Solid).transform;
            _armR = GameMaterials.NewMeshObject("ArmR", transform, armMesh, 0, MeshStyle.Solid).transform;
            _armL.GetComponent<MeshRenderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            _armR.GetComponent<MeshRenderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        }

        public void Sync(SlimeSim sim)
        {
            transform.position = PixelSpace.ToWorld(sim.X, sim.Y, 0f);
            // Widens x and z and flattens y by the same amount: a Squish of 0.2 gives (1.2, 0.8,
            // 1.2), and 0 gives the rest shape.
            _dome.localScale = new Vector3(1f + sim.Squish, 1f - sim.Squish, 1f + sim.Squish);

            bool armsOn = GameConfig.ArmsEnabled;
            // Calls SetActive only when the state actually differs, so an unchanged setting costs
            // nothing per frame.
            if (_armL.gameObject.activeSelf != armsOn) _armL.gameObject.SetActive(armsOn);
            if (_armR.gameObject.activeSelf != armsOn) _armR.gameObject.SetActive(armsOn);
            // With arms off, the geometry is not computed and the hidden arms keep their last
            // pose.
            if (!armsOn) return;

            ArmGeometry g = sim.Geometry();
            PlaceArm(_armL, g.ShoulderL, g.DirL);
            PlaceArm(_armR, g.ShoulderR, g.DirR);
        }

        private static void PlaceArm(Transform arm, Vector2 shoulderPx, Vector2 pixelDir)
        {
            Vector2 dir = PixelSpace.Dir(pixelDir);
            // A zero direction falls back to straight down, so normalizing and Atan2 still give a
            // defined pose.
            if (dir.sqrMagnitude < 1e-12f) dir = Vector2.down;
            dir = dir.normalized;
            // Keep the arm and its rounded cap above the ground in every pose.
            float groundY = PixelSpace.LiftAboveFloor(
                (540f - shoulderPx.y) / PixelSpace.PPU + Mathf.Min(0f, dir.y * ArmLengthWorld) - ArmRadiusWorld);
            arm.position = PixelSpace.ToDepth(shoulderPx.x, shoulderPx.y, groundY);
            // Position and scale come from the same groundY, so they follow a single depth value.
            arm.localScale = Vector3.one * PixelSpace.DepthScale(groundY);
            // The angle is measured about z from +x; for example, a straight-down direction gives
            // -90 degrees.
            float deg = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
            arm.localRotation = Quaternion.Euler(0f, 0f, deg);
        }

        // Rebuild both meshes on a tint change.
        public void SetColor(Color color)
        {
            // An unchanged tint returns early, so no meshes are rebuilt or destroyed.
            if (_color == color) return;
            _color = color;
            SwapMesh(_dome, MeshShapes.BuildSlimeDome(color));
            var arm = MeshShapes.BuildArmCapsule(color, GameConfig.SLIME_W * 0.24f, ArmThicknessPx, 6);
            // The old mesh is read before reassigning because both arms hold it; it is destroyed
            // once, after neither references it.
            var old = _armL.GetComponent<MeshFilter>().sharedMesh;
            _armL.GetComponent<MeshFilter>().sharedMesh = arm;
            _armR.GetComponent<MeshFilter>().sharedMesh = arm;
            Discard(old);
        }

        private static void SwapMesh(Transform target, Mesh mesh)
        {
            var mf = target.GetComponent<MeshFilter>();
            var old = mf.sharedMesh;
            mf.sharedMesh = mesh;
            Discard(old);
        }

        private static void Discard(Mesh mesh)
        {
            if (mesh == null) return;
            // Destroy is deferred while playing; in edit mode DestroyImmediate is used instead.
            if (Application.isPlaying) Destroy(mesh);
            else DestroyImmediate(mesh);
        }
    }
}
