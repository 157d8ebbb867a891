// Stands in for the Unity engine's input, camera, lights, sound and art. There is no renderer, no
// sound and no animation: each keeps what it is told, so that the host can show it.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        static int buttonDown = -1;

        public static Vector3 mousePosition { get; private set; }

        public static bool GetMouseButtonDown(int button) => button == buttonDown;

        // The stand-in's own: the host sets the mouse for one frame (-1: no button went down).
        public static void SetMouse(Vector3 position, int button)
        {
            mousePosition = position;
            buttonDown = button;
        }
    }

    public class Camera : Behaviour
    {
        public static Camera main => Object.FindObjectOfType<Camera>();

        // With no renderer the screen is the world: the point is the world point under the mouse.
        public Ray ScreenPointToRay(Vector3 position) => new Ray(transform.position, position - transform.position);
    }

    public class Light : Behaviour
    {
        public Color color { get; set; } = Color.white;
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        float clipTime;

        public float speed { get; set; } = 1f;

        // The stand-in's own: the method that the placeholder clip's event calls on this object.
        public string clipEvent { get; set; }

        public void SetBool(string name, bool value) => bools[name] = value;
        public bool GetBool(string name) => bools.TryGetValue(name, out bool value) && value;
        public void SetFloat(string name, float value) => floats[name] = value;
        public float GetFloat(string name) => floats.TryGetValue(name, out float value) ? value : 0f;

        // Runs the one-second placeholder clip at speed, sending its event at the end of each cycle.
        public void Update(float deltaTime)
        {
            clipTime += speed * deltaTime;
            for (; clipTime >= 1f; clipTime -= 1f)
            {
                if (clipEvent != null)
                {
                    gameObject.SendMessage(clipEvent);
                }
            }
        }
    }

    public class ParticleSystem : Component
    {
        public int particleCount { get; private set; }

        public void Emit(int count)
        {
            particleCount += count;
        }
    }

    public class Material : Object
    {
    }

    public class MeshRenderer : Component
    {
        public Material material { get; set; }
    }

    public class AudioSource : Behaviour
    {
        // The stand-in's own: how many times it was played.
        public int plays { get; private set; }

        public void Play()
        {
            plays++;
        }
    }
}
