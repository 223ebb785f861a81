// Stand-in for the Unity engine's player loop, written for this project: the host drives it a
// frame at a time, makes prefabs and feeds the pointer and the keys. Not part of Unity's API.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        internal class Coroutine
        {
            public MonoBehaviour Owner;
            public IEnumerator Routine;
            public int Frame;
        }

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<GameObject> destroyQueue = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static int frame;
        private static BoxCollider2D pressed;

        public static bool QuitRequested { get; internal set; }

        /// <summary>
        /// Empties the scene and forgets the saved preferences read so far, as a new start of the
        /// program would.
        /// </summary>
        public static void Reset()
        {
            foreach (var gameObject in objects)
            {
                MarkDestroyed(gameObject);
            }
            objects.Clear();
            destroyQueue.Clear();
            coroutines.Clear();
            pressed = null;
            QuitRequested = false;
            Input.Clear();
            PlayerPrefs.Reload();
            Social.Reset();
        }

        /// <summary>
        /// A prefab: an object outside the scene, never updated nor found, that Instantiate copies.
        /// </summary>
        public static GameObject Prefab(string name)
        {
            var prefab = new GameObject(name);
            prefab.asset = true;
            return prefab;
        }

        public static void Pointer(Vector3 position, bool down, bool up)
        {
            Input.pointer = position;
            Input.down = down;
            Input.up = up;
        }

        public static void Key(KeyCode key)
        {
            Input.key = key;
        }

        public static int RunningCoroutines
        {
            get { return coroutines.Count; }
        }

        public static IEnumerable<T> Find<T>()
        {
            return Scene().SelectMany(g => g.components.OfType<T>());
        }

        internal static IEnumerable<GameObject> Scene()
        {
            return objects.Where(g => g.inScene).ToList();
        }

        private static List<MonoBehaviour> Behaviours()
        {
            return Scene().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();
        }

        public static void Frame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            List<MonoBehaviour> waking;
            // Objects made by Instantiate or AddComponent get Awake only here, at the next Frame
            // call, whereas Unity calls it at once.
            while ((waking = Behaviours().Where(b => !b.awoken).ToList()).Count > 0)
            {
                foreach (var behaviour in waking)
                {
                    behaviour.awoken = true;
                    behaviour.Send("Awake");
                }
            }
            foreach (var behaviour in Behaviours().Where(b => b.enabled && !b.started))
            {
                behaviour.started = true;
                behaviour.Send("Start");
            }
            foreach (var behaviour in Behaviours().Where(b => b.started))
            {
                if (behaviour.enabled && behaviour.gameObject.activeInHierarchy)
                {
                    behaviour.Send("Update");
                }
            }
            RunCoroutines();
            // Mouse events come after Update and coroutines here, while Unity sends them before
            // Update.
            MouseEvents();
            foreach (var gameObject in destroyQueue.ToList())
            {
                gameObject.transform.SetParent(null, false);
                MarkDestroyed(gameObject);
            }
            destroyQueue.Clear();
            objects.RemoveAll(g => g.destroyed);
            Input.Clear();
            frame++;
        }

        private static void RunCoroutines()
        {
            foreach (var coroutine in coroutines.ToList())
            {
                if (!coroutine.Owner || !coroutine.Owner.gameObject.activeInHierarchy)
                {
                    coroutines.Remove(coroutine);
                }
                else if (coroutine.Frame <= frame)
                {
                    bool more;
                    try
                    {
                        more = coroutine.Routine.MoveNext();
                    }
                    catch (Exception e)
                    {
                        Debug.Log("Exception in a coroutine: " + e);
                        more = false;
                    }
                    if (more)
                    {
                        // Whatever the routine yielded is ignored and it resumes on the next
                        // frame, so a wait or a nested routine is not honoured as Unity honours
                        // it.
                        coroutine.Frame = frame + 1;
                    }
                    else
                    {
                        coroutines.Remove(coroutine);
                    }
                }
            }
        }

        /// <summary>
        /// OnMouseUpAsButton goes to the behaviours of the collider that the pointer went down and
        /// up on.
        /// </summary>
        private static void MouseEvents()
        {
            if (Input.down)
            {
                pressed = Physics2D.ColliderAt(Input.pointer);
            }
            if (Input.up)
            {
                var released = Physics2D.ColliderAt(Input.pointer);
                if (released != null && released == pressed)
                {
                    foreach (var behaviour in released.gameObject.components.OfType<MonoBehaviour>().ToList())
                    {
                        behaviour.Send("OnMouseUpAsButton");
                    }
                }
                pressed = null;
            }
        }

        private static void MarkDestroyed(GameObject gameObject)
        {
            gameObject.destroyed = true;
            foreach (var component in gameObject.components)
            {
                component.destroyed = true;
            }
            foreach (var child in gameObject.transform.children)
            {
                MarkDestroyed(child.gameObject);
            }
        }

        /// <summary>
        /// Copies the hierarchy and, of each component, what Unity serializes: public fields of
        /// value types, strings and object references. A new component runs its field initializers.
        /// </summary>
        internal static GameObject Copy(GameObject original)
        {
            var copy = new GameObject(original.name) { tag = original.tag };
            copy.SetActive(original.activeSelf);
            copy.transform.localPosition = original.transform.localPosition;
            copy.transform.localRotation = original.transform.localRotation;
            copy.transform.localScale = original.transform.localScale;
            foreach (var component in original.components.Skip(1))
            {
                var type = component.GetType();
                var clone = (Component) Activator.CreateInstance(type);
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public))
                {
                    var fieldType = field.FieldType;
                    // Unlike Unity, arrays, lists, serializable classes and private serialized
                    // fields are not copied, and references to objects inside the copied hierarchy
                    // keep pointing at the original rather than at the copy.
                    if (fieldType.IsValueType || fieldType == typeof(string) || typeof(Object).IsAssignableFrom(fieldType))
                    {
                        field.SetValue(clone, field.GetValue(component));
                    }
                }
                copy.Attach(clone);
            }
            foreach (var child in original.transform.children)
            {
                Copy(child.gameObject).transform.SetParent(copy.transform, false);
            }
            return copy;
        }
    }
}
