// Stand-in for the Unity engine's devices and assets (audio, sprites, animation, camera, 2D
// physics, canvases, the Input System's PlayerInput), written for this project's headless build.
// They hold their values; sound shows on standard output as what would be heard.
using System.Globalization;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public AudioClip(string name) { this.name = name; }
    }

    public class Sprite : Object
    {
        public Sprite(string name) { this.name = name; }
    }

    public class AnimationClip : Object
    {
        public float length { get; }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
            Engine.Output.WriteLine($"[audio] {name} plays {clip?.name} at volume {Format(volume)}");
        }

        public void PlayOneShot(AudioClip oneShot, float volumeScale = 1f) =>
            Engine.Output.WriteLine($"[audio] {name} plays {oneShot?.name} once at volume {Format(volume * volumeScale)}");

        public void Stop()
        {
            if (isPlaying) Engine.Output.WriteLine($"[audio] {name} stops {clip?.name}");
            isPlaying = false;
        }

        private static string Format(float value) => value.ToString("0.##", CultureInfo.InvariantCulture);
    }

    public class Animator : Behaviour
    {
        public static int StringToHash(string name) => name?.GetHashCode() ?? 0;

        public void Rebind() { }

        public void Play(int stateNameHash, int layer, float normalizedTime) { }

        public void Update(float deltaTime) { }
    }

    public class Camera : Behaviour
    {
        private const float pixelWidth = 1920f;
        private const float pixelHeight = 1080f;

        public float orthographicSize { get; set; } = 5f;

        public static Camera main => Object.FindObjectOfType<Camera>();

        /// <summary>Orthographic mapping: the screen centre is the camera's position, half the height is orthographicSize.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float unitsPerPixel = orthographicSize * 2f / pixelHeight;
            Vector3 origin = transform.position;
            return new Vector3(origin.x + (position.x - pixelWidth / 2f) * unitsPerPixel,
                origin.y + (position.y - pixelHeight / 2f) * unitsPerPixel, position.z);
        }
    }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity { get; set; }
    }

    public class Canvas : Behaviour { }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool blocksRaycasts { get; set; } = true;
        public bool interactable { get; set; } = true;
    }
}

namespace UnityEngine.InputSystem
{
    /// <summary>Sends the host's Move and Look actions as OnMove/OnLook messages to its object (Engine.Move, Engine.Look).</summary>
    public class PlayerInput : MonoBehaviour { }

    public class InputValue
    {
        private readonly object _value;

        internal InputValue(object value) { _value = value; }

        public T Get<T>() => (T)_value;
    }
}
