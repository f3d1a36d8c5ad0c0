// Stand-in for the Unity engine's player loop and renderer: the host calls Step once a frame,
// Quit on exit and Print to see the scene as text.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Threading;
using TMPro;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class Engine
    {
        /// <summary>The scene's objects that have no parent.</summary>
        public static readonly List<GameObject> Roots = new();
        /// <summary>The keys that the host holds down.</summary>
        public static readonly HashSet<KeyCode> Keys = new();
        internal static readonly List<Coroutine> Coroutines = new();
        private static readonly LoopContext context = new();
        private static int frame;

        /// <summary>
        /// Runs one frame: Awake, then Start, then Update on the active behaviours, then the
        /// coroutines. Async continuations posted since the last frame run first.
        /// </summary>
        public static void Step(float deltaTime)
        {
            SynchronizationContext.SetSynchronizationContext(context);
            frame++;
            Time.deltaTime = Time.unscaledDeltaTime = deltaTime;
            // The clock advances only by the deltaTime given to Step, unlike Unity, where
            // realtimeSinceStartup follows the wall clock whatever the frame times.
            Time.realtimeSinceStartup += deltaTime;
            Input.down = new HashSet<KeyCode>(Keys);
            Input.down.ExceptWith(Input.previous);
            Input.previous = new HashSet<KeyCode>(Keys);
            while (context.Posts.TryDequeue(out var post))
                Run(() => post.callback(post.state));

            List<MonoBehaviour> behaviours = FindAll<MonoBehaviour>();
            foreach (MonoBehaviour behaviour in behaviours)
            {
                // Awake waits for the next Step here, unlike Unity, which calls it during
                // AddComponent or Instantiate on an active object.
                if (!behaviour.awoken && behaviour.gameObject.activeInHierarchy)
                {
                    behaviour.awoken = true;
                    Call(behaviour, "Awake");
                }
            }
            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (!behaviour.started && behaviour.gameObject.activeInHierarchy)
                {
                    behaviour.started = true;
                    Call(behaviour, "Start");
                }
            }
            foreach (MonoBehaviour behaviour in behaviours)
            {
                // Update runs on every started behaviour under an active object, since Behaviour
                // has no enabled flag here, unlike Unity, which skips disabled ones.
                if (behaviour.started && behaviour.gameObject.activeInHierarchy)
                    Call(behaviour, "Update");
            }
            foreach (Coroutine coroutine in Coroutines.ToArray())
            {
                // Coroutines keep running here after their object is deactivated, since none
                // records an owner; Unity stops them when the object is deactivated or destroyed.
                if (coroutine.lastFrame != frame && Time.realtimeSinceStartup >= coroutine.resumeAt)
                    Resume(coroutine);
            }
        }

        /// <summary>Runs OnApplicationQuit on every behaviour in the scene.</summary>
        public static void Quit()
        {
            foreach (MonoBehaviour behaviour in FindAll<MonoBehaviour>(true))
                Call(behaviour, "OnApplicationQuit");
        }

        /// <summary>Empties the scene, the clock and the held keys, for tests.</summary>
        public static void Reset()
        {
            Roots.Clear();
            Keys.Clear();
            Coroutines.Clear();
            context.Posts.Clear();
            Input.previous.Clear();
            Time.realtimeSinceStartup = Time.deltaTime = Time.unscaledDeltaTime = 0;
        }

        /// <summary>Prints each active object, indented under its parent.</summary>
        public static void Print()
        {
            var text = new StringBuilder();
            foreach (GameObject root in Roots.ToArray())
                Print(root.transform, "", text);
            Console.Write(text);
        }

        private static void Print(Transform node, string indent, StringBuilder text)
        {
            if (!node.gameObject.activeSelf)
                return;
            text.Append($"{indent}{node.name} pos {node.position} scale {node.localScale} rot {node.eulerAngles.z:F1}");
            if (node.GetComponent<SpriteRenderer>() is SpriteRenderer renderer)
                text.Append($" sprite {renderer.sprite?.name ?? "none"} {renderer.color}");
            if (node.GetComponent<TextMeshProUGUI>() is TextMeshProUGUI label)
                text.Append($" text \"{label.text?.Replace("\n", "\\n")}\"");
            if (node.GetComponent<Image>() is Image image)
                text.Append($" image {image.color}");
            text.AppendLine();
            foreach (Transform child in node.children)
                Print(child, indent + "  ", text);
        }

        /// <summary>The components of type T on the scene's objects, active ones unless all.</summary>
        public static List<T> FindAll<T>(bool all = false) where T : Component
        {
            var found = new List<T>();
            var pending = new Stack<GameObject>();
            for (int i = Roots.Count - 1; i >= 0; i--)
                pending.Push(Roots[i]);
            while (pending.Count > 0)
            {
                GameObject obj = pending.Pop();
                if (!all && !obj.activeSelf)
                    continue;
                foreach (Component component in obj.components)
                {
                    if (component is T match)
                        found.Add(match);
                }
                for (int i = obj.transform.children.Count - 1; i >= 0; i--)
                    pending.Push(obj.transform.children[i].gameObject);
            }
            return found;
        }

        internal static void Resume(Coroutine coroutine)
        {
            coroutine.lastFrame = frame;
            bool more = false;
            Run(() => more = coroutine.routine.MoveNext());
            if (!more)
            {
                Coroutines.Remove(coroutine);
                return;
            }
            coroutine.resumeAt = coroutine.routine.Current is WaitForSecondsRealtime wait
                ? Time.realtimeSinceStartup + wait.waitTime
                : 0;
        }

        private static void Call(MonoBehaviour behaviour, string method)
        {
            MethodInfo info = behaviour.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
            if (info != null)
                Run(() => info.Invoke(behaviour, null));
        }

        /// <summary>Logs a script's exception and goes on, as the engine does.</summary>
        private static void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogError(e is TargetInvocationException { InnerException: Exception inner } ? inner : e);
            }
        }

        private class LoopContext : SynchronizationContext
        {
            public readonly ConcurrentQueue<(SendOrPostCallback callback, object state)> Posts = new();
            public override void Post(SendOrPostCallback d, object state) => Posts.Enqueue((d, state));
        }
    }
}
