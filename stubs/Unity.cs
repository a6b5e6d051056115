// Stand-in for the Unity engine: a scene of game objects holding components, copies of them,
// math on System.Numerics and a fixed step. No physics, rendering, sound or network.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using N = System.Numerics;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;

        public static implicit operator bool(Object o) => o is not null && !o.destroyed;

        public static void Destroy(Object o)
        {
            // Destroy acts at once here, unlike Unity, which delays destruction until after the
            // current update loop; a destroyed GameObject also stays in the scene list.
            o.destroyed = true;
            if (o is Component c) c.gameObject.components.Remove(c);
        }

        public static GameObject Instantiate(GameObject original) => original.Copy(original.name + "(Clone)", true);

        public static T[] FindObjectsOfType<T>() => GameObject.scene.SelectMany(g => g.components.OfType<T>()).ToArray();

        /// <summary>
        /// Only a public parameterless method is found here, unlike Unity, which also calls private
        /// Awake and FixedUpdate methods.
        /// </summary>
        internal static void Call(object target, string method) =>
            target.GetType().GetMethod(method, Type.EmptyTypes)?.Invoke(target, BindingFlags.DoNotWrapExceptions, null, null, null);
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> scene = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        private readonly bool inScene;

        public GameObject(string name) : this(name, true) { }

        internal GameObject(string name, bool inScene)
        {
            this.name = name;
            this.inScene = inScene;
            if (inScene) scene.Add(this);
            AddComponent<Transform>();
        }

        public Transform transform => GetComponent<Transform>();

        private static int constructing;

        // As in Unity, a component's constructor and field initializers may not call Find.
        public static GameObject Find(string name) => constructing > 0 ? throw new InvalidOperationException("Find in a constructor") : scene.Find(g => g.name == name);

        public T AddComponent<T>() where T : Component, new()
        {
            constructing++;
            var component = new T { gameObject = this };
            constructing--;
            components.Add(component);
            if (inScene) Call(component, "Awake");
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        // Copies the components; their references to this object or its components point into the copy.
        internal GameObject Copy(string name, bool inScene)
        {
            var copy = new GameObject(name, inScene);
            var map = new Dictionary<object, object> { [this] = copy };
            copy.components.Clear();
            copy.components.AddRange(components.Select(c => (Component)(map[c] = c.Clone())));
            foreach (var c in copy.components)
                for (var type = c.GetType(); type != null; type = type.BaseType)
                    foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (f.GetValue(c) is object value && map.TryGetValue(value, out var mapped)) f.SetValue(c, mapped);
            if (inScene) copy.components.ForEach(c => Call(c, "Awake"));
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        internal object Clone() => MemberwiseClone();
    }

    public class Transform : Component { public Vector3 position; }

    public class MonoBehaviour : Component { }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public class Sprite : Object { }

    /// <summary>
    /// The attribute adds nothing here, unlike Unity, where AddComponent also adds each required
    /// component.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute { public RequireComponent(Type type) { } }

    public static class Time
    {
        public static float deltaTime = 0.02f;

        // One fixed step: FixedUpdate on every MonoBehaviour in the scene.
        public static void FixedStep()
        {
            foreach (var behaviour in Object.FindObjectsOfType<MonoBehaviour>()) Object.Call(behaviour, "FixedUpdate");
        }
    }

    public struct Vector3
    {
        internal N.Vector3 v;
        public Vector3(float x, float y, float z) => v = new N.Vector3(x, y, z);
        internal Vector3(N.Vector3 v) => this.v = v;

        public static Vector3 zero => default;
        public static Vector3 up => new Vector3(N.Vector3.UnitY);
        public static Vector3 forward => new Vector3(N.Vector3.UnitZ);

        public static float Distance(Vector3 a, Vector3 b) => N.Vector3.Distance(a.v, b.v);
        /// <summary>
        /// A zero vector gives NaN here, unlike Unity, which returns 0.
        /// </summary>
        public static float Angle(Vector3 a, Vector3 b) => MathF.Acos(Math.Clamp(N.Vector3.Dot(N.Vector3.Normalize(a.v), N.Vector3.Normalize(b.v)), -1, 1)) * 180 / MathF.PI;
    }

    public struct Quaternion
    {
        private N.Quaternion q;

        public static Quaternion identity => new Quaternion { q = N.Quaternion.Identity };

        // A zero axis gives the identity.
        public static Quaternion AngleAxis(float angle, Vector3 axis) =>
            axis.v == N.Vector3.Zero ? identity : new Quaternion { q = N.Quaternion.CreateFromAxisAngle(N.Vector3.Normalize(axis.v), angle * MathF.PI / 180) };

        // The rotation that turns Vector3.forward to the direction.
        public static Quaternion LookRotation(Vector3 forward)
        {
            var axis = new Vector3(N.Vector3.Cross(N.Vector3.UnitZ, forward.v));
            return axis.v != N.Vector3.Zero ? AngleAxis(Vector3.Angle(Vector3.forward, forward), axis) : forward.v.Z > 0 ? identity : AngleAxis(180, Vector3.up);
        }

        public static Vector3 operator *(Quaternion rotation, Vector3 v) => new Vector3(N.Vector3.Transform(v.v, rotation.q));
    }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public struct AsyncOperationHandle<T>
    {
        internal T result;
        public T WaitForCompletion() => result;
    }
}

namespace UnityEngine.Networking
{
    /// <summary>
    /// A plain field that is always true here, unlike Unity's, which is true only while a server
    /// runs.
    /// </summary>
    public static class NetworkServer { public static bool active = true; }
}
