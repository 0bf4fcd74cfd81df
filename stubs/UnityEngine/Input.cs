// Stand-in for Unity's Input, Camera and 2D/3D physics hit tests. Touches and keys are set from
// outside (the Host or a test) for the coming frames; colliders are hit-tested through the
// transform chain; the camera maps screen to world as an NGUI UI camera does. Not Unity.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Input replays queued presses, moves, lifts and key presses one step per frame: BeginFrame
    /// applies the next step, and EndFrame clears keys, drops lifted touches and marks held ones
    /// Stationary. The physics and camera code test and map points in x and y only.
    /// </summary>
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public enum KeyCode { None = 0, Backspace = 8, Return = 13, Escape = 27, Space = 32, Menu = 319 }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
        public int tapCount { get; set; }
    }

    public static class Input
    {
        static readonly List<Touch> touchList = new List<Touch>();
        static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        static readonly Queue<Action> steps = new Queue<Action>();
        static Vector3 mouse;

        public static bool multiTouchEnabled { get; set; } = true;
        public static int touchCount { get { return touchList.Count; } }
        public static Touch GetTouch(int index) { return touchList[index]; }
        public static Touch[] touches { get { return touchList.ToArray(); } }
        public static Vector3 mousePosition { get { return mouse; } }
        public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }
        /// <summary>
        /// Reads the same set as GetKeyDown, so a key counts as held only on the frame it was
        /// queued, unlike Unity, where GetKey stays true while the key is down.
        /// </summary>
        public static bool GetKey(KeyCode key) { return keysDown.Contains(key); }
        /// <summary>
        /// Only button 0, driven by finger 0, can be true here, while Unity also reports the other
        /// mouse buttons.
        /// </summary>
        public static bool GetMouseButtonDown(int button) { return button == 0 && touchList.Any(t => t.fingerId == 0 && t.phase == TouchPhase.Began); }
        public static bool GetMouseButton(int button) { return button == 0 && touchList.Any(t => t.fingerId == 0 && t.phase != TouchPhase.Ended); }
        public static bool GetMouseButtonUp(int button) { return button == 0 && touchList.Any(t => t.fingerId == 0 && t.phase == TouchPhase.Ended); }

        // ------------------------------------------------------------ host API: each call is one later frame
        /// <summary>Finger goes down at a screen point on the next free frame.</summary>
        public static void Press(int finger, Vector2 position) { steps.Enqueue(() => Set(finger, position, TouchPhase.Began)); }
        /// <summary>The held finger moves to a screen point on the next free frame.</summary>
        public static void Move(int finger, Vector2 position) { steps.Enqueue(() => Set(finger, position, TouchPhase.Moved)); }
        /// <summary>The held finger lifts on the next free frame.</summary>
        public static void Release(int finger) { Lift(finger, TouchPhase.Ended); }
        /// <summary>The system cancels the held finger's touch on the next free frame.</summary>
        public static void Cancel(int finger) { Lift(finger, TouchPhase.Canceled); }
        static void Lift(int finger, TouchPhase phase)
        {
            steps.Enqueue(() =>
            {
                int i = touchList.FindIndex(t => t.fingerId == finger);
                if (i >= 0) Set(finger, touchList[i].position, phase);
            });
        }
        /// <summary>A tap: down on one frame, up on the next.</summary>
        public static void Tap(int finger, Vector2 position) { Press(finger, position); Release(finger); }
        public static void KeyDown(KeyCode key) { steps.Enqueue(() => keysDown.Add(key)); }

        static void Set(int finger, Vector2 position, TouchPhase phase)
        {
            int i = touchList.FindIndex(t => t.fingerId == finger);
            Vector2 old = i >= 0 ? touchList[i].position : position;
            Touch touch = new Touch { fingerId = finger, position = position, deltaPosition = position - old, phase = phase, tapCount = 1 };
            if (i >= 0) touchList[i] = touch; else touchList.Add(touch);
            if (finger == 0) mouse = position;
        }

        internal static void BeginFrame() { if (steps.Count > 0) steps.Dequeue()(); }
        internal static void EndFrame()
        {
            keysDown.Clear();
            touchList.RemoveAll(t => t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled);
            for (int i = 0; i < touchList.Count; i++)
            {
                Touch t = touchList[i];
                t.phase = TouchPhase.Stationary; t.deltaPosition = Vector2.zero;
                touchList[i] = t;
            }
        }
        internal static void Clear() { touchList.Clear(); keysDown.Clear(); steps.Clear(); }
        public static bool Pending { get { return steps.Count > 0; } }
    }

    public struct Ray
    {
        public Vector3 origin { get; set; }
        public Vector3 direction { get; set; }
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
        public Vector3 GetPoint(float distance) { return origin + direction * distance; }
    }

    public struct Ray2D
    {
        public Vector2 origin { get; set; }
        public Vector2 direction { get; set; }
        public Ray2D(Vector2 origin, Vector2 direction) { this.origin = origin; this.direction = direction.normalized; }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
        public Transform transform { get { return collider == null ? null : collider.transform; } }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Vector2 point { get; internal set; }
        public float distance { get; internal set; }
        public Transform transform { get { return collider == null ? null : collider.transform; } }
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        internal virtual bool Contains(Vector3 local) { return false; }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;
        internal override bool Contains(Vector3 p)
        {
            return Math.Abs(p.x - center.x) <= size.x / 2 && Math.Abs(p.y - center.y) <= size.y / 2;
        }
    }

    public class Collider2D : Behaviour
    {
        public Vector2 offset = Vector2.zero;
        public bool isTrigger;
        internal virtual bool Contains(Vector2 local) { return false; }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
        internal override bool Contains(Vector2 p)
        {
            return Math.Abs(p.x - offset.x) <= size.x / 2 && Math.Abs(p.y - offset.y) <= size.y / 2;
        }
    }

    public class PolygonCollider2D : Collider2D
    {
        public List<Vector2[]> paths = new List<Vector2[]>();
        public int pathCount
        {
            get { return paths.Count; }
            set { while (paths.Count < value) paths.Add(new Vector2[0]); if (paths.Count > value) paths.RemoveRange(value, paths.Count - value); }
        }
        public Vector2[] points { get { return pathCount > 0 ? paths[0] : new Vector2[0]; } set { pathCount = Math.Max(1, pathCount); paths[0] = value; } }
        public void SetPath(int index, Vector2[] points) { if (index >= pathCount) pathCount = index + 1; paths[index] = points; }
        public Vector2[] GetPath(int index) { return paths[index]; }
        internal override bool Contains(Vector2 p)
        {
            p -= offset;
            bool inside = false;
            foreach (Vector2[] poly in paths)
                for (int i = 0, j = poly.Length - 1; i < poly.Length; j = i++)
                    if ((poly[i].y > p.y) != (poly[j].y > p.y) &&
                        p.x < (poly[j].x - poly[i].x) * (p.y - poly[i].y) / (poly[j].y - poly[i].y) + poly[i].x)
                        inside = !inside;
            return inside;
        }
    }

    public static class Physics
    {
        /// <summary>Hits the live box colliders whose outline (x, y in their own space) holds the ray's point.</summary>
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            foreach (Collider c in Engine.LiveComponents(typeof(Collider)).Cast<Collider>())
            {
                if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                Vector3 wp = c.transform.position;
                Vector3 at = new Vector3(ray.origin.x, ray.origin.y, wp.z);
                // Direction and maxDistance are ignored and the box test skips z, unlike Unity,
                // which casts along the ray.
                if (!c.Contains(c.transform.InverseTransformPoint(at))) continue;
                hits.Add(new RaycastHit { collider = c, point = at, distance = Math.Abs(wp.z - ray.origin.z) });
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }
        public static RaycastHit[] RaycastAll(Ray ray) { return RaycastAll(ray, Mathf.Infinity, ~0); }
    }

    public static class Physics2D
    {
        /// <summary>Hits the live 2D colliders whose shape holds the origin (a zero-length ray is a point test).</summary>
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            List<RaycastHit2D> hits = new List<RaycastHit2D>();
            foreach (Collider2D c in Engine.LiveComponents(typeof(Collider2D)).Cast<Collider2D>())
            {
                if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                Vector3 at = new Vector3(origin.x, origin.y, c.transform.position.z);
                // Direction and distance are ignored and the hit distance stays 0, unlike Unity,
                // which casts along the direction.
                if (c.Contains(c.transform.InverseTransformPoint(at))) hits.Add(new RaycastHit2D { collider = c, point = origin });
            }
            return hits.ToArray();
        }
    }

    public class Camera : Behaviour
    {
        public bool orthographic = true;
        public float orthographicSize = 1f;
        public int cullingMask = ~0;

        public static Camera main
        {
            get
            {
                Camera[] all = Engine.LiveComponents(typeof(Camera)).Cast<Camera>().Where(c => c.enabled).ToArray();
                // Unity returns null when no enabled camera is tagged MainCamera, but this stub
                // falls back to any enabled camera.
                return all.FirstOrDefault(c => c.tag == "MainCamera") ?? all.FirstOrDefault();
            }
        }

        float Unit { get { return 2f * orthographicSize / Screen.height; } }
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            Vector3 c = transform.position;
            // The mapping is always orthographic with no rotation, whatever the orthographic field
            // holds, unlike Unity.
            return new Vector3(c.x + (p.x - Screen.width / 2f) * Unit, c.y + (p.y - Screen.height / 2f) * Unit, c.z + p.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 w)
        {
            Vector3 c = transform.position;
            return new Vector3((w.x - c.x) / Unit + Screen.width / 2f, (w.y - c.y) / Unit + Screen.height / 2f, w.z - c.z);
        }
        public Ray ScreenPointToRay(Vector3 p)
        {
            Vector3 w = ScreenToWorldPoint(p);
            // The ray always points along +z, ignoring the camera's rotation and projection.
            return new Ray(new Vector3(w.x, w.y, transform.position.z), Vector3.forward);
        }
        public Rect pixelRect { get { return new Rect(0, 0, Screen.width, Screen.height); } }
    }
}
