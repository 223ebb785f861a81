// Stand-in for Unity's Input and Physics2D.Raycast, written for this project: the host feeds the
// mouse pointer and the keys for a frame; there is no touch screen here.
namespace UnityEngine
{
    public enum KeyCode
    {
        None,
        Escape
    }

    public enum TouchPhase
    {
        Began,
        Moved,
        Ended
    }

    public struct Touch
    {
        public TouchPhase phase;
        public Vector2 position;
    }

    public static class Input
    {
        internal static Vector3 pointer;
        internal static bool down;
        internal static bool up;
        internal static KeyCode key;

        internal static void Clear()
        {
            down = false;
            up = false;
            key = KeyCode.None;
        }

        public static Vector3 mousePosition
        {
            get { return pointer; }
        }

        /// <summary>
        /// Only button 0 is fed; any other button gives false, unlike Unity.
        /// </summary>
        public static bool GetMouseButtonDown(int button)
        {
            return button == 0 && down;
        }

        public static bool GetMouseButtonUp(int button)
        {
            return button == 0 && up;
        }

        public static bool GetKeyDown(KeyCode keyCode)
        {
            return key == keyCode;
        }

        public static int touchCount
        {
            get { return 0; }
        }

        public static Touch[] touches
        {
            get { return new Touch[0]; }
        }

        public static Touch GetTouch(int index)
        {
            return touches[index];
        }
    }

    public struct RaycastHit2D
    {
        public Transform transform { get; internal set; }

        public static implicit operator bool(RaycastHit2D hit)
        {
            return hit.transform != null;
        }
    }

    public static class Physics2D
    {
        /// <summary>
        /// With a zero direction: the enabled collider of an active object under the point.
        /// </summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction)
        {
            // The direction is ignored and the first collider found at the origin wins, unlike
            // Unity, which casts along the direction.
            var collider = ColliderAt(origin);
            return new RaycastHit2D { transform = collider == null ? null : collider.transform };
        }

        internal static BoxCollider2D ColliderAt(Vector3 point)
        {
            foreach (var collider in Engine.Find<BoxCollider2D>())
            {
                if (collider.enabled && collider.gameObject.activeInHierarchy && collider.Contains(point))
                {
                    return collider;
                }
            }
            return null;
        }
    }
}
