/*
 * The free camera: B turns it on and off while the game is in play. While it is on, W/A/S/D move
 * the view along where it faces and the mouse turns it while the right button is held, on unscaled
 * time, so it also moves while the pause menu has stopped the game's time.
 */
using UnityEngine;

namespace FreeCameraAndCollision
{
    internal sealed class FreeCameraController : MonoBehaviour
    {
        /// <summary>
        /// Metres a second, and degrees per unit of mouse axis.
        /// </summary>
        private const float MoveSpeed = 10f;
        private const float LookSpeed = 2f;
        private static FreeCameraController instance;
        /// <summary>
        /// The view as it was when the free camera was turned on, put back when it is turned off.
        /// </summary>
        private Vector3 savedPosition;
        private Quaternion savedRotation;
        private float savedFieldOfView;
        private float yaw;
        private float pitch;

        internal static bool IsFreeCameraOn { get; private set; }

        // The game's main camera.
        internal Camera UnityCamera => Camera.main;

        // The player's view, which the main camera sits on and the game keeps "UI camera" under.
        internal Transform CenterEye => UnityCamera != null ? UnityCamera.transform : null;

        /// <summary>
        /// The field of view the camera had when the free camera was turned on; zoom only narrows
        /// from it.
        /// </summary>
        internal float MaximumZoom { get; private set; }

        private void Awake()
        {
            instance = this;
        }

        private void Update()
        {
            if (GameState.playing && Input.GetKeyDown(KeyCode.B))
            {
                if (IsFreeCameraOn) ExitActiveCamera();
                else Enter();
            }
            if (!IsFreeCameraOn) return;
            Transform eye = CenterEye;
            if (Input.GetMouseButton(1))
            {
                yaw += Input.GetAxis("Mouse X") * LookSpeed;
                pitch = Mathf.Clamp(pitch - Input.GetAxis("Mouse Y") * LookSpeed, -89f, 89f);
                eye.rotation = Quaternion.Euler(pitch, yaw, 0f);
            }
            Vector3 move = Vector3.zero;
            if (Input.GetKey(KeyCode.W)) move += eye.forward;
            if (Input.GetKey(KeyCode.S)) move -= eye.forward;
            if (Input.GetKey(KeyCode.D)) move += eye.right;
            if (Input.GetKey(KeyCode.A)) move -= eye.right;
            eye.position += move * (MoveSpeed * Time.unscaledDeltaTime);
        }

        private void Enter()
        {
            Camera camera = UnityCamera;
            if (camera == null) return;
            Transform eye = camera.transform;
            savedPosition = eye.position;
            savedRotation = eye.rotation;
            savedFieldOfView = camera.fieldOfView;
            MaximumZoom = camera.fieldOfView;
            // Looking starts from where the view faces now.
            Vector3 forward = eye.forward;
            yaw = Mathf.Atan2(forward.x, forward.z) * Mathf.Rad2Deg;
            pitch = -Mathf.Asin(Mathf.Clamp(forward.y, -1f, 1f)) * Mathf.Rad2Deg;
            IsFreeCameraOn = true;
        }

        // Turns the free camera off, putting the view's position, rotation and field of view
        // back.
        internal static void ExitActiveCamera()
        {
            if (!IsFreeCameraOn) return;
            IsFreeCameraOn = false;
            Camera camera = instance.UnityCamera;
            if (camera == null) return;
            camera.transform.position = instance.savedPosition;
            camera.transform.rotation = instance.savedRotation;
            camera.fieldOfView = instance.savedFieldOfView;
        }

        internal void SetZoom(float fieldOfView)
        {
            if (IsFreeCameraOn && UnityCamera != null) UnityCamera.fieldOfView = fieldOfView;
        }
    }
}
