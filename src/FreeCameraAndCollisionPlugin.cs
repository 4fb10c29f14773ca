/*
 * The mod's plugin: applies the Harmony patches, adds the free camera and the photo mode to its
 * object, and connects photo mode to Player Model once every plugin is loaded.
 */
using BepInEx;
using HarmonyLib;

namespace FreeCameraAndCollision
{
    [BepInPlugin(Guid, "Free Camera and Collision", "1.0.0")]
    public sealed class FreeCameraAndCollisionPlugin : BaseUnityPlugin
    {
        private const string Guid = "com.modmaker.freecameraandcollision";

        private void Awake()
        {
            new Harmony(Guid).PatchAll(typeof(FreeCameraAndCollisionPlugin).Assembly);
            FreeCameraController controller = gameObject.AddComponent<FreeCameraController>();
            gameObject.AddComponent<PhotoMode>().Initialize(controller, this);
        }

        // Start runs after every plugin's Awake, so Player Model, if installed, is in the
        // chainloader's list by then.
        private void Start()
        {
            PhotoMode.ConnectPlayerModel(this);
        }

        internal void LogInitializationError(string message)
        {
            Logger.LogError(message);
        }
    }
}
