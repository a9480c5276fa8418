// Stand-in for the Unity engine: the frame loop, message dispatch and deferred destroys (Engine), and the driver (StandIn)
// that the start program and the tests use to run frames, inject input and read back what was drawn. Written from the
// project's callers; not Unity's code.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Engine
    {
        internal const float DeltaTime = 1.0f / 30;

        internal static int FrameCount;

        internal static float Time
        {
            get { return FrameCount * DeltaTime; }
        }

        static readonly List<Object> sPendingDestroy = new List<Object>();
        static readonly Dictionary<(Type, string), MethodInfo> sMessages = new Dictionary<(Type, string), MethodInfo>();

        // The most-derived declaration of a message, public or not, up the base classes.
        static MethodInfo FindMessage(Type type, string message)
        {
            MethodInfo found;
            if (sMessages.TryGetValue((type, message), out found))
            {
                return found;
            }
            for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (var method in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (method.Name == message && method.GetParameters().Length <= 1)
                    {
                        found = method;
                        break;
                    }
                }
                if (found != null)
                {
                    break;
                }
            }
            sMessages[(type, message)] = found;
            return found;
        }

        static void Call(MonoBehaviour target, string message, object arg = null)
        {
            var method = FindMessage(target.GetType(), message);
            if (method == null)
            {
                return;
            }
            try
            {
                method.Invoke(target, method.GetParameters().Length == 0 ? null : new[] { arg });
            }
            catch (TargetInvocationException e)
            {
                // As in the engine, an exception in one script is logged and the frame goes on.
                StandIn.Errors.Add(e.InnerException);
                Console.Error.WriteLine(e.InnerException);
            }
        }

        internal static void AwakeIfReady(MonoBehaviour behaviour)
        {
            if (behaviour != null && !behaviour.Awoken && behaviour.gameObject.activeInHierarchy)
            {
                behaviour.Awoken = true;
                Call(behaviour, "Awake");
            }
        }

        static bool IsLive(MonoBehaviour behaviour)
        {
            return behaviour.Awoken && behaviour.enabled && !behaviour.IsDestroyed && behaviour.gameObject.activeInHierarchy;
        }

        static List<MonoBehaviour> LiveBehaviours()
        {
            var list = new List<MonoBehaviour>();
            foreach (var go in GameObject.SceneObjects.ToArray())
            {
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                foreach (var component in go.Components)
                {
                    if (component is MonoBehaviour behaviour && IsLive(behaviour))
                    {
                        list.Add(behaviour);
                    }
                }
            }
            return list;
        }

        static void RunStarts()
        {
            foreach (var behaviour in LiveBehaviours())
            {
                if (!behaviour.Started && IsLive(behaviour))
                {
                    behaviour.Started = true;
                    Call(behaviour, "Start");
                }
            }
        }

        static void Broadcast(string message)
        {
            foreach (var behaviour in LiveBehaviours())
            {
                // An object disabled or destroyed earlier in this pass gets no more messages.
                if (behaviour.Started && IsLive(behaviour))
                {
                    Call(behaviour, message);
                }
            }
        }

        internal static void Send(GameObject go, string message, object arg)
        {
            if (go == null || !go.activeInHierarchy)
            {
                return;
            }
            foreach (var component in go.Components)
            {
                if (component is MonoBehaviour behaviour && IsLive(behaviour))
                {
                    Call(behaviour, message, arg);
                }
            }
        }

        internal static void Frame()
        {
            Input.BeginFrame();
            AudioSource.Played.Clear();
            RunStarts();
            Broadcast("FixedUpdate");
            Physics2D.Simulate(DeltaTime);
            RunStarts();
            Broadcast("Update");
            Broadcast("LateUpdate");
            GUI.BeginFrame();
            Broadcast("OnGUI");
            GUI.EndFrame();
            FlushDestroys();
            FrameCount++;
        }

        internal static void DestroyLater(Object obj)
        {
            if (!sPendingDestroy.Contains(obj))
            {
                sPendingDestroy.Add(obj);
            }
        }

        static void FlushDestroys()
        {
            while (sPendingDestroy.Count > 0)
            {
                var pending = sPendingDestroy.ToArray();
                sPendingDestroy.Clear();
                foreach (var obj in pending)
                {
                    DestroyNow(obj);
                }
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.IsDestroyed)
            {
                return;
            }
            if (obj is GameObject go)
            {
                foreach (var child in go.transform.Children.ToArray())
                {
                    DestroyNow(child.gameObject);
                }
                foreach (var component in go.Components)
                {
                    if (!(component is Transform))
                    {
                        DestroyNow(component);
                    }
                }
                go.IsDestroyed = true;
                go.transform.IsDestroyed = true;
                go.transform.parent?.Children.Remove(go.transform);
                GameObject.SceneObjects.Remove(go);
            }
            else if (obj is Component component && !(component is Transform))
            {
                if (component is MonoBehaviour behaviour && behaviour.Awoken)
                {
                    Call(behaviour, "OnDestroy");
                }
                component.IsDestroyed = true;
                component.gameObject.Detach(component);
            }
            else
            {
                obj.IsDestroyed = true;
            }
        }

        internal static void Reset()
        {
            foreach (var go in GameObject.SceneObjects.ToArray())
            {
                if (go.transform.parent == null)
                {
                    DestroyNow(go);
                }
            }
            GameObject.SceneObjects.Clear();
            sPendingDestroy.Clear();
            FrameCount = 0;
        }
    }

    // The driver: what the start program and the tests use to run the engine.
    public static class StandIn
    {
        // Exceptions that scripts threw inside messages; the frame went on after each.
        public static readonly List<Exception> Errors = new List<Exception>();

        public static int FrameCount
        {
            get { return Engine.FrameCount; }
        }

        public static void Step(int frames = 1)
        {
            for (int i = 0; i < frames; i++)
            {
                Engine.Frame();
            }
        }

        public static void SetKey(KeyCode key, bool down)
        {
            Input.Hold(key, down);
        }

        // GUI coordinates: origin at the top left of the screen.
        public static void SetMouse(float guiX, float guiY)
        {
            Input.MouseScreen = new Vector3(guiX, Screen.height - guiY, 0);
        }

        public static void SetMouseButton(int button, bool down)
        {
            Input.Hold(KeyCode.Mouse0 + button, down);
        }

        // Turns the mouse wheel delta notches, as Input.GetAxis("Mouse ScrollWheel") reads it: positive is a turn up.
        public static void Scroll(float delta)
        {
            Input.AddScroll(delta);
        }

        public static void Type(string text)
        {
            Input.PendingText += text;
        }

        // The lines that the last frame's OnGUI drew.
        public static IReadOnlyList<string> GuiLines
        {
            get { return GUI.LastFrameLines; }
        }

        // The sounds that sources started in the last frame, as "clip volume".
        public static IReadOnlyList<string> Sounds
        {
            get { return AudioSource.Played.ToArray(); }
        }

        // The live scene objects, in creation order.
        public static IReadOnlyList<GameObject> Objects
        {
            get { return GameObject.SceneObjects.ToArray(); }
        }

        // Destroys every scene object and clears the engine's state, for a fresh start.
        public static void Reset()
        {
            Engine.Reset();
            Input.Reset();
            Physics2D.Reset();
            GUI.Reset();
            Resources.Reset();
            Camera.Reset();
            RenderTexture.Reset();
            Random.Reset();
            Errors.Clear();
        }
    }
}
