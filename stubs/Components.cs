// Stand-in for Unity's built-in components that the game's scripts call (SpriteRenderer,
// BoxCollider2D, Animator, ParticleSystem, AudioSource, AudioClip, Camera, UI.Text), written for this
// project. Nothing is drawn: the host prints what the screen shows, sounds and particles print a line.
using System;

namespace UnityEngine
{
    public class SpriteRenderer : Behaviour
    {
        public Color color = Color.white;
        public int sortingOrder;

        /// <summary>
        /// Sprites are centred on their object.
        /// </summary>
        public Bounds bounds
        {
            get { return new Bounds { center = transform.position }; }
        }
    }

    public class BoxCollider2D : Behaviour
    {
        public Vector2 size = new Vector2(1, 1);

        /// <summary>
        /// The point lies inside the box in the object's own rotated, scaled frame.
        /// </summary>
        internal bool Contains(Vector3 point)
        {
            var local = Quaternion.Inverse(transform.rotation) * (point - transform.position);
            var scale = transform.lossyScale;
            return Math.Abs(local.x) <= Math.Abs(size.x * scale.x) / 2 && Math.Abs(local.y) <= Math.Abs(size.y * scale.y) / 2;
        }
    }

    /// <summary>
    /// Animations are not played: a trigger has no effect that the game reads.
    /// </summary>
    public class Animator : Behaviour
    {
        public void SetTrigger(string name)
        {
        }
    }

    public class ParticleSystem : Component
    {
        public void Play()
        {
            Console.WriteLine("[particles] " + gameObject.name);
        }
    }

    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        public void PlayOneShot(AudioClip clip)
        {
            Console.WriteLine("[sound] " + clip.name);
        }

        /// <summary>
        /// Only one-shot sounds are played here, so nothing is left to stop.
        /// </summary>
        public void Stop()
        {
        }
    }

    /// <summary>
    /// Screen units are world units.
    /// </summary>
    public class Camera : Behaviour
    {
        public static Camera main
        {
            get
            {
                foreach (var camera in Engine.Find<Camera>())
                {
                    if (camera.gameObject.tag == "MainCamera")
                    {
                        return camera;
                    }
                }
                return null;
            }
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return position;
        }
    }
}

namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text = "";
    }
}
