// Stand-in for the Unity engine's object model (Object, GameObject, Component, Behaviour,
// MonoBehaviour): only the members that the game's scripts call, written for this project.
using System;
using System.Collections;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;

        public string name { get; set; }

        private static bool IsNull(Object o)
        {
            return ReferenceEquals(o, null) || o.destroyed;
        }

        // As in Unity, a destroyed object compares equal to null.
        public static implicit operator bool(Object o)
        {
            return !IsNull(o);
        }

        public static bool operator ==(Object a, Object b)
        {
            return IsNull(a) ? IsNull(b) : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            return ReferenceEquals(this, other);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// The object goes, with its children, at the end of the frame.
        /// </summary>
        public static void Destroy(Object o)
        {
            // A component passed here is ignored, unlike Unity, which removes it from its object.
            if (o is GameObject gameObject && !IsNull(o))
            {
                Engine.destroyQueue.Add(gameObject);
            }
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            // Only a GameObject may be passed: a component throws an invalid cast here, while
            // Unity clones its object and returns the copy's component.
            return (T) (Object) Engine.Copy((GameObject) (Object) original);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            var copy = Engine.Copy((GameObject) (Object) original);
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            return (T) (Object) copy;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly System.Collections.Generic.List<Component> components =
            new System.Collections.Generic.List<Component>();
        /// <summary>Set on prefabs: they stand outside the scene.</summary>
        internal bool asset;

        public string tag = "Untagged";

        public GameObject(string name)
        {
            this.name = name;
            Attach(new Transform());
            Engine.objects.Add(this);
        }

        public Transform transform
        {
            get { return (Transform) components[0]; }
        }

        public bool activeSelf { get; private set; } = true;

        public bool activeInHierarchy
        {
            get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        internal bool inScene
        {
            get { return !destroyed && !transform.root.gameObject.asset; }
        }

        public void SetActive(bool value)
        {
            // No OnEnable or OnDisable is sent, unlike Unity.
            activeSelf = value;
        }

        internal Component Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            return (T) Attach(new T());
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        /// <summary>
        /// Active objects of the scene only, as in Unity.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            return Engine.Scene().Where(g => g.tag == tag && g.activeInHierarchy).ToArray();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;

        /// <summary>
        /// As in Unity, the routine runs at once up to its first yield.
        /// </summary>
        public void StartCoroutine(IEnumerator routine)
        {
            // Unity refuses to start a coroutine on an inactive object; this stub runs it.
            if (routine.MoveNext())
            {
                Engine.coroutines.Add(new Engine.Coroutine { Owner = this, Routine = routine, Frame = Engine.frame + 1 });
            }
        }

        internal void Send(string message)
        {
            var method = GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                null, Type.EmptyTypes, null);
            try
            {
                method?.Invoke(this, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.Log("Exception in " + GetType().Name + "." + message + ": " + e.InnerException);
            }
        }
    }
}
