// Stand-in for the Unity engine: the built-in components, input, physics queries, clock and log
// that src/ uses. Sound and pictures are not played or drawn: Play prints a line instead.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float realtimeSinceStartup { get; internal set; }
    }

    public static class Random
    {
        private static readonly System.Random source = new();
        /// <summary>
        /// Range here can never return max, since NextDouble is below 1, while Unity's float Range
        /// includes both ends.
        /// </summary>
        public static float Range(float min, float max) => min + (float)source.NextDouble() * (max - min);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
    }

    public enum KeyCode { LeftArrow, RightArrow, Space, G }

    /// <summary>Reads the keys that the host holds in Engine.Keys.</summary>
    public static class Input
    {
        internal static HashSet<KeyCode> down = new(), previous = new();

        public static float GetAxisRaw(string axisName)
        {
            if (axisName != "Horizontal")
                throw new ArgumentException("Input Axis " + axisName + " is not setup.");
            return (Engine.Keys.Contains(KeyCode.RightArrow) ? 1 : 0) - (Engine.Keys.Contains(KeyCode.LeftArrow) ? 1 : 0);
        }

        public static bool GetButton(string buttonName)
        {
            if (buttonName != "Jump")
                throw new ArgumentException("Input Button " + buttonName + " is not setup.");
            return Engine.Keys.Contains(KeyCode.Space);
        }

        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
    }

    public class BoxCollider2D : Behaviour
    {
        public Vector2 size = new Vector2(1, 1);
    }

    public struct RaycastHit2D
    {
        public BoxCollider2D collider;
        public Vector2 point;
        public float distance;
    }

    public static class Physics2D
    {
        private const int IgnoreRaycastLayer = 2;

        /// <summary>
        /// The nearest active box along the ray, of unlimited length; a ray that starts inside or
        /// on the edge of a box hits it at distance 0.
        /// </summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction)
        {
            var nearest = new RaycastHit2D();
            double length = Math.Sqrt((double)direction.x * direction.x + (double)direction.y * direction.y);
            double[] o = { origin.x, origin.y };
            double[] d = { length > 0 ? direction.x / length : 0, length > 0 ? direction.y / length : 0 };
            // Only box colliders count here, sized without the transform's scale or rotation,
            // unlike Unity, where every 2D collider counts and boxes scale and turn with their
            // objects.
            foreach (BoxCollider2D box in Engine.FindAll<BoxCollider2D>())
            {
                if (box.gameObject.layer == IgnoreRaycastLayer)
                    continue;
                Vector3 centre = box.transform.position;
                double[] min = { centre.x - box.size.x / 2.0, centre.y - box.size.y / 2.0 };
                double[] max = { centre.x + box.size.x / 2.0, centre.y + box.size.y / 2.0 };
                double enter = 0, exit = double.PositiveInfinity;
                for (int axis = 0; axis < 2; axis++)
                {
                    if (d[axis] == 0)
                    {
                        if (o[axis] < min[axis] || o[axis] > max[axis])
                            exit = -1;
                        continue;
                    }
                    double t1 = (min[axis] - o[axis]) / d[axis], t2 = (max[axis] - o[axis]) / d[axis];
                    enter = Math.Max(enter, Math.Min(t1, t2));
                    exit = Math.Min(exit, Math.Max(t1, t2));
                }
                if (enter > exit || (nearest.collider != null && enter >= nearest.distance))
                    continue;
                nearest.collider = box;
                nearest.distance = (float)enter;
                nearest.point = new Vector2((float)(o[0] + d[0] * enter), (float)(o[1] + d[1] * enter));
            }
            return nearest;
        }
    }

    public class Camera : Behaviour
    {
        public float orthographicSize = 5;
        public int pixelWidth = 1280, pixelHeight = 720;
        /// <summary>
        /// This returns the first active camera found, unlike Unity, which returns the first
        /// enabled camera tagged MainCamera.
        /// </summary>
        public static Camera main => Engine.FindAll<Camera>() is { Count: > 0 } cameras ? cameras[0] : null;
    }

    public class AudioSource : Behaviour
    {
        public float pitch = 1;
        private float? playedAt;
        /// <summary>
        /// This counts seconds since Play regardless of any clip, unlike Unity's time, which is the
        /// playback position within the clip.
        /// </summary>
        public float time => playedAt == null ? 0 : Time.realtimeSinceStartup - playedAt.Value;

        public void Play()
        {
            playedAt = Time.realtimeSinceStartup;
            string path = name;
            for (Transform parent = transform.parent; parent != null; parent = parent.parent)
                path = parent.name + "/" + path;
            Console.WriteLine($"Sound: {path} (pitch {pitch:F2})");
        }
    }

    public class Sprite : Object { }

    public class SpriteRenderer : Behaviour
    {
        public Sprite sprite;
        public Color color = new Color(1, 1, 1);
    }

    public class WaitForSecondsRealtime
    {
        public float waitTime;
        public WaitForSecondsRealtime(float time) => waitTime = time;
    }
}
