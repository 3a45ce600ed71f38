// Stand-in for UnityEngine, the game engine that hosts the game and calls the plug-in's messages.
// Unity is not served by a package registry here; this file holds only the members that the
// plug-in and the game's stand-in use: objects that compare equal to null once destroyed, game
// objects with components and a transform hierarchy, vectors, and the clocks the host advances.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>The base of every engine object. A destroyed object compares equal to null, as in the engine.</summary>
    public class Object
    {
        private bool _destroyed;
        private string _name = "";

        public virtual string name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>Destroys a game object with its components and children, or one component.</summary>
        public static void Destroy(Object obj)
        {
            if (obj == null) return;
            var go = obj as GameObject;
            if (go != null)
            {
                foreach (Transform child in new List<Transform>(go.transform.m_children)) Destroy(child.gameObject);
                foreach (Component component in new List<Component>(go.m_components)) Destroy(component);
            }
            var behaviour = obj as MonoBehaviour;
            if (behaviour != null)
            {
                behaviour.Invoke("OnDisable");
                behaviour.Invoke("OnDestroy");
            }
            obj._destroyed = true;
        }

        private static bool IsNull(Object obj) { return ReferenceEquals(obj, null) || obj._destroyed; }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = IsNull(a), bNull = IsNull(b);
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object obj) { return !IsNull(obj); }
        public override bool Equals(object other) { return ReferenceEquals(this, other); }
        public override int GetHashCode() { return base.GetHashCode(); }
    }

    /// <summary>A thing in the scene: a transform and a list of components.</summary>
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        public Transform transform { get; private set; }

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            transform.Attach(this);
            m_components.Add(transform);
        }

        /// <summary>Adds a component and runs its Awake, as the engine does.</summary>
        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T();
            component.Attach(this);
            m_components.Add(component);
            component.Invoke("Awake");
            return component;
        }

        public T GetComponent<T>() where T : Component
        {
            foreach (Component component in m_components)
            {
                var found = component as T;
                if (found != null) return found;
            }
            return null;
        }
    }

    /// <summary>Something attached to a game object.</summary>
    public class Component : Object
    {
        public GameObject gameObject { get; private set; }
        public Transform transform { get { return gameObject.transform; } }

        public override string name
        {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }

        internal void Attach(GameObject owner) { gameObject = owner; }

        /// <summary>Calls the named message on every behaviour of this game object, as the engine calls Awake, Start or Update.</summary>
        public void SendMessage(string methodName)
        {
            foreach (Component component in new List<Component>(gameObject.m_components))
            {
                if (component is MonoBehaviour && component != null) component.Invoke(methodName);
            }
        }

        internal void Invoke(string methodName)
        {
            MethodInfo method = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (method != null) method.Invoke(this, null);
        }
    }

    /// <summary>A component with engine messages (Awake, Start, Update, LateUpdate, OnDisable, OnDestroy).</summary>
    public class MonoBehaviour : Component
    {
    }

    /// <summary>A collision shape.</summary>
    public class Collider : Component
    {
    }

    /// <summary>Position and scale in the hierarchy.</summary>
    public sealed class Transform : Component
    {
        internal readonly List<Transform> m_children = new List<Transform>();
        private Transform _parent;

        public Vector3 localScale = Vector3.one;
        public Vector3 position;

        public Transform parent
        {
            get { return _parent; }
            set
            {
                if (_parent != null) _parent.m_children.Remove(this);
                _parent = value;
                if (value != null) value.m_children.Add(this);
            }
        }

        public bool IsChildOf(Transform parent)
        {
            for (Transform t = this; t != null; t = t._parent)
            {
                if (t == parent) return true;
            }
            return false;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component
        {
            var found = new List<T>();
            Collect(found);
            return found.ToArray();
        }

        private void Collect<T>(List<T> found) where T : Component
        {
            foreach (Component component in gameObject.m_components)
            {
                var match = component as T;
                if (match != null) found.Add(match);
            }
            foreach (Transform child in m_children) child.Collect(found);
        }
    }

    /// <summary>Drives a humanoid skeleton.</summary>
    public sealed class Animator : Component
    {
        internal readonly Dictionary<HumanBodyBones, Transform> m_bones = new Dictionary<HumanBodyBones, Transform>();

        public Transform GetBoneTransform(HumanBodyBones humanBoneId)
        {
            Transform bone;
            return m_bones.TryGetValue(humanBoneId, out bone) ? bone : null;
        }

        public void SetBone(HumanBodyBones humanBoneId, Transform bone) { m_bones[humanBoneId] = bone; }
    }

    public enum HumanBodyBones
    {
        Hips = 0,
        Neck = 9,
        Head = 10,
    }

    public struct Vector3 : IEquatable<Vector3>
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 one { get { return new Vector3(1f, 1f, 1f); } }
        public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static bool operator ==(Vector3 a, Vector3 b) { return a.Equals(b); }
        public static bool operator !=(Vector3 a, Vector3 b) { return !a.Equals(b); }
        public bool Equals(Vector3 other) { return x == other.x && y == other.y && z == other.z; }
        public override bool Equals(object other) { return other is Vector3 && Equals((Vector3)other); }
        public override int GetHashCode() { return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2); }

        public static float Distance(Vector3 a, Vector3 b)
        {
            Vector3 d = a - b;
            return (float)Math.Sqrt(d.x * d.x + d.y * d.y + d.z * d.z);
        }
    }

    public static class Mathf
    {
        public static float Abs(float f) { return Math.Abs(f); }
    }

    /// <summary>The engine's clocks. The host moves them on frame by frame.</summary>
    public static class Time
    {
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float realtimeSinceStartup { get; private set; }

        /// <summary>One frame of deltaTime seconds passes, at a time scale of 1.</summary>
        public static void Advance(float deltaTime)
        {
            time += deltaTime;
            unscaledTime += deltaTime;
            realtimeSinceStartup += deltaTime;
        }
    }

    public static class Application
    {
        /// <summary>True on a dedicated server, started with -batchmode.</summary>
        public static bool isBatchMode { get; set; }
    }

    public static class SystemInfo
    {
        /// <summary>A batch-mode process has no graphics device.</summary>
        public static Rendering.GraphicsDeviceType graphicsDeviceType
        {
            get { return Application.isBatchMode ? Rendering.GraphicsDeviceType.Null : Rendering.GraphicsDeviceType.Vulkan; }
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType
    {
        Direct3D11 = 2,
        Null = 4,
        Vulkan = 21,
    }
}
