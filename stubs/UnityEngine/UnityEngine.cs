// Stand-in for the Unity engine (the engine is not rebuilt here): only the members the scripts in src/ call,
// and Engine, the player loop that the start runs. The console is the screen.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        bool destroyed;

        public static implicit operator bool(Object o)
        {
            return o != null && !o.destroyed;
        }
        /// <summary>
        /// Marks the object destroyed at once; Unity delays the actual destruction until after the
        /// current Update loop.
        /// </summary>
        public static void Destroy(Object o)
        {
            o.destroyed = true;
            if(o is GameObject g) g.components.ForEach(c => c.destroyed = true);
        }
        public static void DontDestroyOnLoad(Object o) { }
    }

    public class GameObject : Object
    {
        public string name;
        public bool activeSelf = true;
        public readonly Transform transform = new Transform();
        internal List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            Engine.objects.Add(this);
        }
        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            return component;
        }
        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }
        public void SetActive(bool value)
        {
            if(activeSelf != value) Debug.Log(name + (value ? " shown" : " hidden"));
            activeSelf = value;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public Transform transform => gameObject.transform;

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }
    }

    public class MonoBehaviour : Component
    {
        internal bool awoken, started;

        public void StartCoroutine(IEnumerator routine)
        {
            if(Engine.Step(routine)) Engine.coroutines.Add(routine);
        }
    }

    // The player loop: Awake, Start, Update, LateUpdate and coroutines each frame; OnApplicationQuit at quit.
    public static class Engine
    {
        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<IEnumerator> coroutines = new List<IEnumerator>();

        static readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();

        public static void Frame()
        {
            Time.deltaTime = (float)clock.Elapsed.TotalSeconds;
            clock.Restart();
            // Awake runs in the first Frame after an object is made, unlike Unity, which calls
            // Awake as the component is added to an active object.
            Call(b => !b.awoken, "Awake", b => b.awoken = true);
            Call(b => b.awoken && !b.started, "Start", b => b.started = true);
            Call(b => b.started, "Update");
            Call(b => b.started, "LateUpdate");
            foreach(var routine in coroutines.ToList())
            {
                if(routine.Current is AsyncOperation operation && !operation.isDone) continue;
                if(!Step(routine)) coroutines.Remove(routine);
            }
        }
        public static void Quit()
        {
            Call(b => true, "OnApplicationQuit");
            objects.ForEach(Object.Destroy);
            objects.Clear();
            coroutines.Clear();
        }

        internal static bool Step(IEnumerator routine)
        {
            try
            {
                return routine.MoveNext();
            }
            catch(Exception e)
            {
                Debug.Log(e);
                return false;
            }
        }
        static void Call(Func<MonoBehaviour, bool> which, string method, Action<MonoBehaviour> before = null)
        {
            var behaviours = objects.Where(o => o && o.activeSelf).SelectMany(o => o.components).OfType<MonoBehaviour>();
            foreach(var behaviour in behaviours.Where(b => b && which(b)).ToList())
            {
                before?.Invoke(behaviour);
                try
                {
                    behaviour.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(behaviour, null);
                }
                catch(TargetInvocationException e)
                {
                    Debug.Log(e.InnerException);
                }
            }
        }
    }

    public class AsyncOperation
    {
        public volatile bool isDone;
    }

    public class Transform
    {
        public Vector3 position;
        public Vector3 localEulerAngles;

        float Yaw => localEulerAngles.y * Mathf.Deg2Rad;
        public Vector3 forward => new Vector3((float)Math.Sin(Yaw), 0, (float)Math.Cos(Yaw));
        public Vector3 right => new Vector3((float)Math.Cos(Yaw), 0, -(float)Math.Sin(Yaw));

        public void Rotate(Vector3 axis, float angle)
        {
            // Adds to the Euler angles with no wrap, so angles can go below 0 or past 360; Unity's
            // localEulerAngles reads back in 0 to 360, so -80 would read as 280.
            localEulerAngles = localEulerAngles + axis * angle;
        }
    }

    public class Camera : Component { }

    public class CharacterController : Component
    {
        public void Move(Vector3 motion)
        {
            transform.position = transform.position + motion;
        }
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public struct Vector3
    {
        public float x, y, z;
        public static Vector3 up => new Vector3(0, 1, 0);

        public Vector3(float x, float y, float z = 0)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
        public override string ToString() => $"RGBA({r:F3}, {g:F3}, {b:F3}, {a:F3})";
    }

    public static class Mathf
    {
        public const float Deg2Rad = (float)Math.PI / 180;

        public static float Clamp(float value, float min, float max) => Math.Max(min, Math.Min(max, value));
        public static int Clamp(int value, int min, int max) => Math.Max(min, Math.Min(max, value));
    }

    // Seconds since the frame before, as the player loop measures them.
    public static class Time
    {
        public static float deltaTime { get; internal set; }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }
    }

    public class SerializeField : Attribute { }
    public class Space : Attribute { }
}
