// Stand-in for the Unity engine: objects, components and transforms, with only the members that
// src/ and example/ call. Not Unity's code; written from what the game's scripts need of it.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeFieldAttribute : Attribute
    {
    }

    public class Object
    {
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            return Engine.Copy(original, position, rotation);
        }

        /// <summary>
        /// Takes only a whole object; Unity's Destroy also takes a single component.
        /// </summary>
        public static void Destroy(GameObject obj)
        {
            Engine.Destroy(obj);
        }
    }

    public class GameObject : Object
    {
        public string name;
        internal bool active = true;
        internal bool prefab;
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            Engine.Objects.Add(this);
            Attach(new Transform());
        }

        public Transform transform
        {
            get { return (Transform)components[0]; }
        }

        /// <summary>
        /// Live while it and every parent are active and its root is not a prefab.
        /// </summary>
        public bool activeInHierarchy
        {
            get
            {
                Transform t = transform;
                for (; t.parent != null; t = t.parent)
                {
                    if (!t.gameObject.active)
                    {
                        return false;
                    }
                }
                return t.gameObject.active && !t.gameObject.prefab;
            }
        }

        public void SetActive(bool value)
        {
            active = value;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
            {
                if (c is T found)
                {
                    return found;
                }
            }
            return default;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = Attach(new T());
            Engine.Register(component);
            return component;
        }

        internal T Attach<T>(T component) where T : Component
        {
            component.gameObject = this;
            components.Add(component);
            return component;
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

    public class MonoBehaviour : Component
    {
        internal bool awoken;
        internal bool started;
        internal Action[] messages;
    }

    public class Transform : Component
    {
        internal Vector3 worldPosition;
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        /// <summary>
        /// Only stored: setting it neither turns nor moves any child, unlike Unity, where children
        /// turn about their parent.
        /// </summary>
        public Quaternion rotation = Quaternion.identity;

        /// <summary>
        /// The world position; children move with it.
        /// </summary>
        public Vector3 position
        {
            get { return worldPosition; }
            set
            {
                Vector3 delta = value - worldPosition;
                worldPosition = value;
                foreach (Transform child in children)
                {
                    child.position = child.worldPosition + delta;
                }
            }
        }

        /// <summary>
        /// Setting the parent keeps the world position, as Unity does by default.
        /// </summary>
        public Transform parent
        {
            get { return parentTransform; }
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }

        /// <summary>
        /// Moves along world axes whatever the rotation, unlike Unity, whose one-argument Translate
        /// moves along the object's own axes.
        /// </summary>
        public void Translate(Vector3 translation)
        {
            position = position + translation;
        }
    }
}
