// Stand-in for the Unity engine's UI, TextMeshPro and scene management: the members that src/ uses.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Color color = new Color(1, 1, 1);
    }

    public class Button : Behaviour
    {
        public ButtonClickedEvent onClick = new();

        /// <summary>A click invokes the listeners.</summary>
        public class ButtonClickedEvent
        {
            private readonly List<Action> listeners = new();
            public void AddListener(Action call) => listeners.Add(call);
            public void Invoke() => listeners.ForEach(call => call());
        }
    }
}

namespace UnityEngine.SceneManagement
{
    /// <summary>Nothing of it is called; it is here so that the scripts' using compiles.</summary>
    public static class SceneManager { }
}

namespace TMPro
{
    public class TextMeshProUGUI : Behaviour
    {
        public string text;
    }
}
