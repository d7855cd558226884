// Stand-in for the Unity engine: the host's part. It keeps the scene, copies prefabs, sends the
// scripts their messages frame by frame, and moves the pointer. Not Unity's code; the program in
// example/ and the tests drive the game through it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        private static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        private static readonly List<GameObject> doomed = new List<GameObject>();
        private static readonly Dictionary<Type, MethodInfo[]> messages = new Dictionary<Type, MethodInfo[]>();
        private static readonly Dictionary<Type, FieldInfo[]> fields = new Dictionary<Type, FieldInfo[]>();
        private static readonly string[] messageNames = { "Awake", "Start", "FixedUpdate", "Update", "OnMouseEnter", "OnMouseExit" };
        private const int Awake = 0, Start = 1, FixedUpdate = 2, Update = 3, OnMouseEnter = 4, OnMouseExit = 5;

        private static GameObject hovered;

        internal static int Frames;

        /// <summary>
        /// The world point the pointer stands at; null until it is first moved.
        /// </summary>
        public static Vector3? Pointer;

        public static bool QuitRequested { get; internal set; }

        /// <summary>
        /// Empties the scene and the input, and sets the clock back to zero.
        /// </summary>
        public static void Reset()
        {
            Objects.Clear();
            behaviours.Clear();
            doomed.Clear();
            hovered = null;
            Pointer = null;
            Frames = 0;
            QuitRequested = false;
            Input.Reset();
        }

        /// <summary>
        /// A new object outside the scene: it and what is copied from it get no messages until copied.
        /// </summary>
        public static GameObject Prefab(string name)
        {
            return new GameObject(name) { prefab = true };
        }

        public static List<GameObject> LiveObjects()
        {
            return Objects.Where((o) => o.activeInHierarchy).ToList();
        }

        public static void Frame()
        {
            Frames++;
            List<MonoBehaviour> current = behaviours.ToList();
            foreach (MonoBehaviour b in current)
            {
                // Awake comes here, in the first Frame that finds the object live, so an object
                // switched on between frames wakes only at the next Frame; Unity sends Awake at
                // SetActive itself.
                if (!b.started && b.gameObject.activeInHierarchy)
                {
                    WakeUp(b);
                    b.started = true;
                    Send(b, Start);
                }
            }
            SendAll(current, FixedUpdate);
            MovePointer(current);
            SendAll(current, Update);

            HashSet<GameObject> gone = doomed.SelectMany(Tree).ToHashSet();
            foreach (GameObject obj in doomed)
            {
                obj.transform.parent = null;
            }
            Objects.RemoveAll(gone.Contains);
            behaviours.RemoveAll((b) => gone.Contains(b.gameObject));
            doomed.Clear();
            Input.EndFrame();
        }

        internal static void Destroy(GameObject obj)
        {
            doomed.Add(obj);
        }

        internal static void Register(Component component)
        {
            if (component is MonoBehaviour b)
            {
                behaviours.Add(b);
                if (b.gameObject.activeInHierarchy)
                {
                    WakeUp(b);
                }
            }
        }

        /// <summary>
        /// Copies the object with its children and components. References to objects inside the
        /// original point at their copies, and no list, array or other held object is shared.
        /// </summary>
        internal static GameObject Copy(GameObject original, Vector3 position, Quaternion rotation)
        {
            Dictionary<object, object> map = new Dictionary<object, object>();
            List<GameObject> originals = Tree(original).ToList();
            foreach (GameObject o in originals)
            {
                GameObject c = new GameObject(o.name) { active = o.active };
                map[o] = c;
                map[o.transform] = c.transform;
                foreach (Component component in o.components.Skip(1))
                {
                    map[component] = c.Attach((Component)Activator.CreateInstance(component.GetType()));
                }
            }
            foreach (GameObject o in originals)
            {
                GameObject c = (GameObject)map[o];
                c.transform.parent = o.transform.parent == null ? null : (Transform)map[o.transform.parent];
                // Offsets from the root are kept unturned and only the root takes the new
                // rotation; Unity turns the whole copy, children's offsets and rotations alike.
                c.transform.worldPosition = position + (o.transform.worldPosition - original.transform.worldPosition);
                c.transform.rotation = o == original ? rotation : o.transform.rotation;
                foreach (Component component in o.components.Skip(1))
                {
                    // Every instance field is copied, private ones without SerializeField
                    // included, and delegates are shared; Unity's Instantiate carries over only
                    // serialized fields and leaves the others at their initial values.
                    CopyFields(component, map[component], map);
                }
            }
            foreach (GameObject o in originals)
            {
                foreach (Component component in ((GameObject)map[o]).components.Skip(1))
                {
                    Register(component);
                }
            }
            return (GameObject)map[original];
        }

        private static IEnumerable<GameObject> Tree(GameObject root)
        {
            yield return root;
            foreach (Transform child in root.transform.children)
            {
                foreach (GameObject o in Tree(child.gameObject))
                {
                    yield return o;
                }
            }
        }

        private static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            foreach (FieldInfo f in Fields(from.GetType()))
            {
                f.SetValue(to, CopyValue(f.GetValue(from), map));
            }
        }

        private static object CopyValue(object value, Dictionary<object, object> map)
        {
            if (value == null || value is string || value is Delegate || value.GetType().IsValueType)
            {
                return value;
            }
            if (value is Object obj)
            {
                return map.TryGetValue(obj, out object copy) ? copy : obj;
            }
            if (value is Array array)
            {
                Array copy = (Array)array.Clone();
                if (copy.Rank == 1)
                {
                    for (int i = 0; i < copy.Length; i++)
                    {
                        copy.SetValue(CopyValue(copy.GetValue(i), map), i);
                    }
                }
                return copy;
            }
            if (value is IList list)
            {
                IList copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list)
                {
                    copy.Add(CopyValue(item, map));
                }
                return copy;
            }
            object held = RuntimeHelpers.GetUninitializedObject(value.GetType());
            CopyFields(value, held, map);
            return held;
        }

        /// <summary>
        /// The instance fields of a type and its bases, short of the engine's own component bases.
        /// </summary>
        private static FieldInfo[] Fields(Type type)
        {
            if (!fields.TryGetValue(type, out FieldInfo[] found))
            {
                List<FieldInfo> all = new List<FieldInfo>();
                for (Type t = type; t != typeof(MonoBehaviour) && t != typeof(Component) && t != typeof(object); t = t.BaseType)
                {
                    all.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
                }
                fields[type] = found = all.ToArray();
            }
            return found;
        }

        /// <summary>
        /// A script's message methods, private ones included, looked up once per type; a method
        /// declared on a derived type hides the base's. Each script binds them once.
        /// </summary>
        private static Action Message(MonoBehaviour b, int message)
        {
            if (b.messages == null)
            {
                Type type = b.GetType();
                if (!messages.TryGetValue(type, out MethodInfo[] found))
                {
                    found = messageNames.Select((name) =>
                    {
                        for (Type t = type; t != typeof(MonoBehaviour); t = t.BaseType)
                        {
                            MethodInfo m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, Type.EmptyTypes);
                            if (m != null)
                            {
                                return m;
                            }
                        }
                        return null;
                    }).ToArray();
                    messages[type] = found;
                }
                b.messages = found.Select((m) => m?.CreateDelegate<Action>(b)).ToArray();
            }
            return b.messages[message];
        }

        private static void Send(MonoBehaviour b, int message)
        {
            Message(b, message)?.Invoke();
        }

        private static void SendAll(List<MonoBehaviour> current, int message)
        {
            foreach (MonoBehaviour b in current)
            {
                if (Message(b, message) != null && b.gameObject.activeInHierarchy)
                {
                    Send(b, message);
                }
            }
        }

        private static void SendAll(GameObject obj, int message)
        {
            foreach (MonoBehaviour b in obj.components.OfType<MonoBehaviour>().ToList())
            {
                Send(b, message);
            }
        }

        private static void WakeUp(MonoBehaviour b)
        {
            if (!b.awoken)
            {
                b.awoken = true;
                Send(b, Awake);
            }
        }

        /// <summary>
        /// The object under the pointer is the nearest live one with OnMouseEnter within 0.6
        /// units; when it changes, the old one is told of the exit and the new one of the enter.
        /// </summary>
        private static void MovePointer(List<MonoBehaviour> current)
        {
            GameObject under = null;
            if (Pointer.HasValue)
            {
                float best = 0.6f;
                foreach (MonoBehaviour b in current)
                {
                    if (Message(b, OnMouseEnter) != null && b.gameObject.activeInHierarchy)
                    {
                        // Distance ignores z and needs no collider; Unity instead raycasts from
                        // the camera and sends these messages only to objects that have a
                        // collider.
                        Vector3 d = b.transform.position - Pointer.Value;
                        float distance = (float)Math.Sqrt(d.x * d.x + d.y * d.y);
                        if (distance <= best)
                        {
                            best = distance;
                            under = b.gameObject;
                        }
                    }
                }
            }
            if (under != hovered)
            {
                if (hovered != null)
                {
                    SendAll(hovered, OnMouseExit);
                }
                hovered = under;
                if (under != null)
                {
                    SendAll(under, OnMouseEnter);
                }
            }
        }
    }
}
