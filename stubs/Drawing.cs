// Stand-in for the Unity engine: what draws. Each component only keeps the state that the screen
// would show; example/ prints it. Only the members that src/ and example/ call.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine
{
    public class SpriteRenderer : Component
    {
        public Color color = Color.white;
    }

    public class LineRenderer : Component
    {
        private Vector3[] positions = new Vector3[2];

        public Color startColor = Color.white;
        public Color endColor = Color.white;

        public void SetPosition(int index, Vector3 position)
        {
            positions[index] = position;
        }

        public Vector3 GetPosition(int index)
        {
            return positions[index];
        }
    }

    public class ParticleSystem : Component
    {
        private Color color = Color.white;

        public MainModule main
        {
            get { return new MainModule { system = this }; }
        }

        /// <summary>
        /// A struct whose setters write through to its system.
        /// </summary>
        public struct MainModule
        {
            internal ParticleSystem system;

            public Color startColor
            {
                get { return system.color; }
                set { system.color = value; }
            }
        }
    }
}

namespace UnityEngine.UI
{
    public class Image : Component
    {
        public Color color = Color.white;
    }

    public class Button : Component
    {
        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        public class ButtonClickedEvent
        {
            private List<Action> listeners = new List<Action>();

            public void AddListener(Action call)
            {
                listeners.Add(call);
            }

            public void Invoke()
            {
                foreach (Action call in listeners)
                {
                    call();
                }
            }
        }
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : Component
    {
        public string text = "";
        public Color color = Color.white;
    }
}
