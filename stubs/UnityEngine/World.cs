// Stand-in for the Unity engine (UnityEngine): the plain, deterministic frame loop. It keeps the
// scene's objects, calls the component messages (Awake, OnEnable, Start, FixedUpdate, Update,
// LateUpdate, OnDisable, OnDestroy), runs coroutines, clones hierarchies for Instantiate and
// carries out deferred Destroy. Time.fixedDeltaTime is the step; one Step is one physics step and
// one frame. Events (sounds, effects, damage, log lines) are reported through Print.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class World
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly HashSet<Component> awoken = new HashSet<Component>();
        private static readonly List<Component> pendingStart = new List<Component>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<(Object target, float at)> pendingDestroy = new List<(Object, float)>();
        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Receives every printed event line; the host example writes it to the console.</summary>
        public static Action<string> Output = Console.WriteLine;
        /// <summary>Every printed event line since the last Reset.</summary>
        public static readonly List<string> Events = new List<string>();
        /// <summary>Runs once per physics step, after FixedUpdate (physics and game systems hook in here).</summary>
        public static event Action PhysicsStep;

        public static void Print(string line)
        {
            Events.Add(line);
            Output?.Invoke(line);
        }

        public static IEnumerable<GameObject> Objects => objects.Where(o => o).ToArray();

        internal static void Register(GameObject o) => objects.Add(o);

        /// <summary>An object put under a prefab becomes part of that prefab.</summary>
        internal static void LeaveScene(GameObject o)
        {
            o.inScene = false;
            objects.Remove(o);
            foreach (var child in o.transform.children) LeaveScene(child.gameObject);
        }

        internal static bool HasAwoken(Component c) => awoken.Contains(c);

        internal static MethodInfo Method(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out var m)) return m;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && m == null; t = t.BaseType)
                m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            return methods[(type, name)] = m;
        }

        internal static void Call(Component c, string name)
        {
            var m = Method(c.GetType(), name);
            if (m == null) return;
            // An exception inside a message ends the whole Step here. Unity logs it and goes on
            // with the other components.
            try { m.Invoke(c, null); }
            catch (TargetInvocationException e) { throw new Exception(c.GetType().Name + "." + name + " failed: " + e.InnerException?.Message, e.InnerException); }
        }

        /// <summary>Awake then OnEnable for a component of an active scene object.</summary>
        internal static void Awaken(Component c)
        {
            if (!awoken.Add(c)) return;
            Call(c, "Awake");
            if (c.destroyed) return;
            if (!(c is Behaviour b) || b.enabled)
            {
                Call(c, "OnEnable");
            }
            pendingStart.Add(c);
        }

        internal static void ActiveChanged(GameObject o, bool nowActive)
        {
            foreach (var t in o.GetComponentsInChildren<Transform>(true))
            {
                if (!t.gameObject.activeInHierarchy && nowActive) continue;
                foreach (var c in t.gameObject.components.ToArray())
                {
                    if (c.destroyed) continue;
                    if (nowActive)
                    {
                        if (!awoken.Contains(c)) Awaken(c);
                        else if (!(c is Behaviour b) || b.enabled) Call(c, "OnEnable");
                    }
                    else if (awoken.Contains(c) && (!(c is Behaviour b) || b.enabled)) Call(c, "OnDisable");
                }
            }
        }

        private static bool Runs(Component c) =>
            c && awoken.Contains(c) && c.gameObject.activeInHierarchy && (!(c is Behaviour b) || b.enabled);

        /// <summary>Advances the world by one physics step and one frame.</summary>
        public static void Step()
        {
            float dt = Time.fixedDeltaTime;
            // Every frame here lasts exactly one fixed step, with one FixedUpdate per frame. In
            // Unity, deltaTime is the measured frame time and FixedUpdate may run zero or several
            // times in a frame.
            Time.deltaTime = dt;
            RunStarts();
            foreach (var c in Live()) if (Runs(c)) Call(c, "FixedUpdate");
            Physics.Simulate(dt);
            PhysicsStep?.Invoke();
            RunStarts();
            foreach (var c in Live()) if (Runs(c)) Call(c, "Update");
            RunCoroutines();
            foreach (var c in Live()) if (Runs(c)) Call(c, "LateUpdate");
            Time.time += dt;
            Time.fixedTime = Time.time;
            RunDestroys();
        }

        /// <summary>Steps the world for the given number of seconds.</summary>
        public static void Run(float seconds)
        {
            int steps = (int)Math.Round(seconds / Time.fixedDeltaTime);
            for (int i = 0; i < steps; i++) Step();
        }

        private static Component[] Live() =>
            objects.Where(o => o && o.activeInHierarchy).SelectMany(o => o.components).Where(c => c && !(c is Transform)).ToArray();

        private static void RunStarts()
        {
            while (pendingStart.Count > 0)
            {
                var batch = pendingStart.ToArray();
                pendingStart.Clear();
                foreach (var c in batch) if (Runs(c)) Call(c, "Start");
                    else if (c && !c.destroyed) pendingStart.Add(c);
                if (pendingStart.SequenceEqual(batch)) break;
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner };
            co.stack.Push(routine);
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        private static void RunCoroutines()
        {
            foreach (var co in coroutines.ToArray())
            {
                if (co.finished || !co.owner) { co.finished = true; continue; }
                if (Time.time < co.waitUntil) continue;
                Advance(co);
            }
            coroutines.RemoveAll(c => c.finished);
        }

        private static void Advance(Coroutine co)
        {
            while (co.stack.Count > 0)
            {
                var top = co.stack.Peek();
                if (!top.MoveNext()) { co.stack.Pop(); continue; }
                switch (top.Current)
                {
                    case null: return;
                    case WaitForSeconds w: co.waitUntil = Time.time + w.seconds; return;
                    case Coroutine other: if (!other.finished) { co.stack.Push(WaitFor(other)); } return;
                    case IEnumerator nested: co.stack.Push(nested); continue;
                    case YieldInstruction y when y.keepWaiting: co.stack.Push(WaitFor(y)); return;
                    default: return;
                }
            }
            co.finished = true;
        }

        private static IEnumerator WaitFor(YieldInstruction y) { while (y.keepWaiting) yield return null; }

        internal static void Destroy(Object o, float delay)
        {
            if (!o) return;
            pendingDestroy.Add((o, Time.time + delay));
        }

        /// <summary>Whether Destroy was called on the object and it is waiting for the end of the frame.</summary>
        public static bool IsDestroying(Object o) => pendingDestroy.Any(p => ReferenceEquals(p.target, o) && p.at <= Time.time + 1e-6f);

        private static void RunDestroys()
        {
            var due = pendingDestroy.Where(p => p.at <= Time.time + 1e-6f).ToArray();
            pendingDestroy.RemoveAll(p => p.at <= Time.time + 1e-6f);
            foreach (var p in due) DestroyNow(p.target);
        }

        internal static void DestroyNow(Object o)
        {
            if (!o) return;
            switch (o)
            {
                case GameObject go:
                    foreach (var child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
                    foreach (var c in Enumerable.Reverse(go.components.ToArray())) DestroyComponent(c, true);
                    go.transform.parentTransform?.children.Remove(go.transform);
                    go.destroyed = true;
                    objects.Remove(go);
                    break;
                // Destroying a Transform is silently ignored here, whereas Unity rejects it with
                // an error message.
                case Transform t:
                    break;
                case Component c:
                    DestroyComponent(c, false);
                    c.gameObject.components.Remove(c);
                    break;
                default:
                    o.destroyed = true;
                    break;
            }
        }

        private static void DestroyComponent(Component c, bool withObject)
        {
            if (c.destroyed) return;
            if (awoken.Contains(c))
            {
                if (c.gameObject.activeInHierarchy && (!(c is Behaviour b) || b.enabled)) Call(c, "OnDisable");
                Call(c, "OnDestroy");
                awoken.Remove(c);
            }
            c.destroyed = true;
        }

        /// <summary>Removes every scene object and resets time, for a fresh run.</summary>
        public static void Reset()
        {
            foreach (var o in objects.ToArray()) if (o && o.transform.parent == null) DestroyNow(o);
            objects.Clear(); awoken.Clear(); pendingStart.Clear(); coroutines.Clear(); pendingDestroy.Clear();
            Events.Clear();
            Time.time = 0f; Time.fixedTime = 0f;
        }

        // ---- cloning ----

        internal static Object Clone(Object original, Transform parent, Vector3? position, Quaternion? rotation, bool intoScene)
        {
            if (original is Component comp)
            {
                var goClone = (GameObject)Clone(comp.gameObject, parent, position, rotation, intoScene);
                int index = comp.gameObject.components.IndexOf(comp);
                return goClone.components[index];
            }
            if (!(original is GameObject source)) return original.CloneAsset();

            var map = new Dictionary<Object, Object>();
            var clone = CopyHierarchy(source, map, intoScene);
            foreach (var pair in map)
                if (pair.Value is Component c && !(c is Transform)) Remap(c, map);
            clone.name = source.name + "(Clone)";
            var t = clone.transform;
            if (parent != null) t.SetParent(parent, false);
            if (position.HasValue) t.position = position.Value;
            if (rotation.HasValue) t.rotation = rotation.Value;
            if (intoScene && clone.activeInHierarchy) ActiveChanged(clone, true);
            return clone;
        }

        private static GameObject CopyHierarchy(GameObject source, Dictionary<Object, Object> map, bool intoScene)
        {
            var copy = new GameObject(source.name, intoScene) { layer = source.layer, tag = source.tag };
            copy.SetActive(source.activeSelf);
            map[source] = copy;
            var st = source.transform;
            var ct = copy.transform;
            ct.localPosition = st.localPosition; ct.localRotation = st.localRotation; ct.localScale = st.localScale;
            map[st] = ct;
            foreach (var c in source.components.Skip(1))
            {
                if (c.destroyed) continue;
                var cc = (Component)c.CloneAsset();
                cc.gameObject = copy;
                copy.components.Add(cc);
                map[c] = cc;
            }
            foreach (var child in st.children)
            {
                var childCopy = CopyHierarchy(child.gameObject, map, intoScene);
                childCopy.transform.parentTransform = ct;
                ct.children.Add(childCopy.transform);
            }
            return copy;
        }

        private static void Remap(object target, Dictionary<Object, Object> map)
        {
            for (var type = target.GetType(); type != null && type != typeof(Object); type = type.BaseType)
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var value = f.GetValue(target);
                    var mapped = RemapValue(value, map, 0);
                    if (!ReferenceEquals(mapped, value)) f.SetValue(target, mapped);
                }
        }

        private static object RemapValue(object value, Dictionary<Object, Object> map, int depth)
        {
            if (value == null || depth > 4) return value;
            if (value is Object o) return map.TryGetValue(o, out var m) ? m : value;
            var type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || value is string || value is Delegate) return value;
            if (value is Array array)
            {
                var et = type.GetElementType();
                if (et.IsPrimitive || et.IsEnum || et == typeof(string)) return array.Clone();
                var copy = (Array)array.Clone();
                for (int i = 0; i < copy.Length; i++) copy.SetValue(RemapValue(copy.GetValue(i), map, depth + 1), i);
                return copy;
            }
            if (type.IsGenericType && (type.GetGenericTypeDefinition() == typeof(Dictionary<,>) || type.GetGenericTypeDefinition() == typeof(HashSet<>)))
                return Activator.CreateInstance(type, value);
            if (value is IList list && type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(type);
                foreach (var item in list) copy.Add(RemapValue(item, map, depth + 1));
                return copy;
            }
            if (type.IsValueType && type.Namespace != "UnityEngine")
            {
                object boxed = value;
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    f.SetValue(boxed, RemapValue(f.GetValue(boxed), map, depth + 1));
                return boxed;
            }
            return value;
        }
    }

    public static class Time
    {
        /// <summary>
        /// These are writable fields here, unlike Unity's read-only time and deltaTime properties.
        /// </summary>
        public static float time;
        public static float fixedTime;
        public static float deltaTime = 0.02f;
        public static float fixedDeltaTime = 0.02f;
    }

    public static class Random
    {
        /// <summary>
        /// A fixed seed of 1 makes every run draw the same numbers. Unity seeds its generator
        /// arbitrarily at startup.
        /// </summary>
        private static System.Random rng = new System.Random(1);
        public static void InitState(int seed) => rng = new System.Random(seed);
        public static float value => (float)rng.NextDouble();
        /// <summary>
        /// NextDouble never returns 1, so value stays below 1 and the float Range stays below max.
        /// In Unity both include the upper bound.
        /// </summary>
        public static float Range(float min, float max) => min + (max - min) * value;
        public static int Range(int min, int max) => max <= min ? min : rng.Next(min, max);
        public static Vector3 insideUnitSphere
        {
            get
            {
                while (true)
                {
                    var v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                    if (v.sqrMagnitude <= 1f) return v;
                }
            }
        }
    }
}
