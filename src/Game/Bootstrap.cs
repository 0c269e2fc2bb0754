/*
 * Builds the whole scene from code on wake. It caps the frame rate, creates the camera and sun,
 * and puts the court, two slimes, ball and particle field under a "World" root. It then adds post
 * effects, hands every view to a freshly added GameDirector and wires the HUD to it. Other
 * components reach the director through Director.
 */
using UnityEngine;
using UnityEngine.Rendering.Universal;

namespace Volleyball.Game
{
    /// <summary>
    /// Gives this Awake an earlier slot than default-order scripts already in the scene, so the
    /// scene objects are created ahead of theirs.
    /// </summary>
    [DefaultExecutionOrder(-100)]
    [DisallowMultipleComponent]
    public class Bootstrap : MonoBehaviour
    {
        [Tooltip("Потолок частоты кадров. В оригинале это clock.tick(FPS).")]
        [SerializeField] private int targetFps = 60;

        public GameDirector Director { get; private set; }

        private void Awake()
        {
            // Unity ignores targetFrameRate while vSync is on, so vSync is switched off first. A
            // zero or negative targetFps falls back to 60.
            QualitySettings.vSyncCount = 0;
            Application.targetFrameRate = targetFps > 0 ? targetFps : 60;

            var camera = BuildCamera();
            BuildLight();

            var world = new GameObject("World").transform;
            world.SetParent(transform, false);

            var court = CourtView.Create(world);
            var slime1 = SlimeView.Create("Slime1", world, Palette.P1_COLOR);
            var slime2 = SlimeView.Create("Slime2", world, Palette.P2_COLOR);
            var ball = BallView.Create("Ball", world);

            var fxGo = new GameObject("Particles");
            fxGo.transform.SetParent(world, false);
            var particles = fxGo.AddComponent<ParticleField>();
            PostFx.Create(transform);

            Director = gameObject.AddComponent<GameDirector>();
            // Setup receives every view built above, so all of them must exist before this call.
            Director.Setup(camera, court, slime1, slime2, ball, particles);

            // AddComponent runs GameHud's Awake immediately, before Director is assigned here, so
            // the HUD can only see the director after this line.
            gameObject.AddComponent<GameHud>().Director = Director;
        }

        private Camera BuildCamera()
        {
            // The MainCamera tag makes this camera reachable through Camera.main.
            var go = new GameObject("Main Camera")
            {
                tag = "MainCamera",
                transform =
                {
                    position = new Vector3(0f, PixelSpace.Cam.Height, -PixelSpace.Cam.Dist),
                    rotation = Quaternion.identity,
                },
            };

            var camera = go.AddComponent<Camera>();
            camera.orthographic = false;
            camera.clearFlags = CameraClearFlags.SolidColor;
            camera.backgroundColor = Palette.INDIGO;
            camera.allowHDR = true;
            camera.allowMSAA = true;

            // URP post-processing is on, but URP's own anti-aliasing is off, which leaves MSAA
            // (allowed above) as the only edge smoothing requested here.
            var urpData = camera.GetUniversalAdditionalCameraData();
            urpData.renderPostProcessing = true;
            urpData.antialiasing = AntialiasingMode.None;

            go.AddComponent<DioramaCamera>();
            go.AddComponent<AudioListener>();
            return camera;
        }

        private void BuildLight()
        {
            var go = new GameObject("Sun");
            go.transform.SetParent(transform, false);

            // LookRotation aims the light's forward axis along this normalized direction, which
            // points down (negative y) and into the scene (positive z).
            var downDir = new Vector3(0.32f, -0.58f, 0.75f).normalized;
            go.transform.rotation = Quaternion.LookRotation(downDir, Vector3.up);

            var sun = go.AddComponent<Light>();
            sun.type = LightType.Directional;
            sun.color = Color.white;
            sun.intensity = 1.0f;
            sun.shadows = LightShadows.Soft;
            sun.shadowStrength = 0.35f;

            RenderSettings.ambientMode = UnityEngine.Rendering.AmbientMode.Trilight;
            RenderSettings.ambientLight = Color.black;
            RenderSettings.fog = false;
        }
    }
}
