// Stand-in for the game engine's UI (UnityEngine.UI, UnityEngine.Events): texts, images and
// buttons as plain data.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => listeners.Add(call);

        /// <summary>Calls every listener; the host calls it for a click.</summary>
        public void Invoke() => listeners.ForEach(listener => listener());
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Component
    {
        public Color color = Color.white;

        public RectTransform rectTransform => (RectTransform)transform;
    }

    public class Text : Graphic
    {
        public string text = string.Empty;
    }

    public class Image : Graphic
    {
        private float fill = 1;

        /// <summary>Kept between 0 and 1.</summary>
        public float fillAmount
        {
            get => fill;
            set => fill = Math.Clamp(value, 0, 1);
        }
    }

    public class Button : Component
    {
        public UnityEvent onClick = new UnityEvent();
    }
}
