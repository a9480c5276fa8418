// Stand-in for the Unity engine: IMGUI (GUI, GUILayout, GUILayoutOption, Event, EventType, ScaleMode) and the per-frame control record. Written from the project's callers; not Unity's code.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public enum EventType
    {
        Repaint,
    }

    public enum ScaleMode
    {
        ScaleAndCrop,
    }

    // The stand-in runs a single OnGUI pass per frame, and that pass is always a repaint.
    public sealed class Event
    {
        static readonly Event sRepaint = new Event();

        public static Event current
        {
            get { return sRepaint; }
        }

        /// <summary>
        /// Always Repaint in this stub, whereas Unity calls OnGUI several times a frame with
        /// Event.current.type set to kinds such as Layout, Repaint, MouseDown or KeyDown.
        /// </summary>
        public EventType type
        {
            get { return EventType.Repaint; }
        }
    }

    public sealed class GUILayoutOption
    {
        internal readonly float Width;

        internal GUILayoutOption(float width)
        {
            Width = width;
        }
    }

    public static class GUI
    {
        public delegate void WindowFunction(int id);

        // One nesting level: the screen, a window, a group or a scroll view.
        sealed class Area
        {
            public float X;         // absolute position of the area's (0, 0)
            public float Y;
            public Rect Clip;       // absolute visible rect; clicks outside it are ignored
            public float Width;     // width available to GUILayout
            public float LayoutY;   // next GUILayout row, relative to (X, Y)
        }

        const float LayoutRowHeight = 20f;

        static readonly List<Area> sAreas = new List<Area>();
        static List<string> sLines = new List<string>();
        static int sIndent;
        static Vector2 sMouse;
        static bool sMouseDown;
        static bool sClickUsed;

        // Text field focus: a field is its order of call within the frame plus its absolute rect.
        static int sFieldCount;
        static int sFocusIndex = -1;
        static Rect sFocusRect;
        static bool sFocusClaimed;

        // The window whose function is running, and the window being dragged.
        static bool sInWindow;
        static int sWindowId;
        static Rect sWindowRect;
        static readonly List<Action> sPendingWindows = new List<Action>();
        static readonly Dictionary<int, Rect> sMovedWindows = new Dictionary<int, Rect>();
        static int? sDragId;
        static Vector2 sDragLast;

        internal static List<string> LastFrameLines = new List<string>();

        /// <summary>
        /// Only stored in this stub and never read; in Unity, depth orders the GUI of different
        /// scripts, with lower values drawn on top.
        /// </summary>
        public static int depth { get; set; }
        /// <summary>
        /// Both colors are only stored here and change nothing in the recorded lines, unlike Unity,
        /// which tints the controls drawn after they are set.
        /// </summary>
        public static Color color { get; set; } = Color.white;
        public static Color backgroundColor { get; set; } = Color.white;

        static GUI()
        {
            ResetAreas();
        }

        internal static void Reset()
        {
            ClearFrame();
            LastFrameLines = new List<string>();
            sMouseDown = false;
            sFocusIndex = -1;
            sDragId = null;
            sMovedWindows.Clear();
            depth = 0;
            color = Color.white;
            backgroundColor = Color.white;
        }

        internal static void BeginFrame()
        {
            ClearFrame();
            sMouse = new Vector2(Input.MouseScreen.x, Screen.height - Input.MouseScreen.y);
            sMouseDown = Input.GetMouseButtonDown(0);
        }

        static void ClearFrame()
        {
            ResetAreas();
            sLines = new List<string>();
            sIndent = 0;
            sFieldCount = 0;
            sClickUsed = sFocusClaimed = sInWindow = false;
            sPendingWindows.Clear();
        }

        internal static void EndFrame()
        {
            foreach (var window in sPendingWindows)
            {
                window();
            }
            sPendingWindows.Clear();
            // A click that no text field took clears the focus.
            if (sMouseDown && !sFocusClaimed)
            {
                sFocusIndex = -1;
            }
            if (!Input.GetMouseButton(0))
            {
                sDragId = null;
            }
            LastFrameLines = sLines;
        }

        // ---- layout state ----

        static void ResetAreas()
        {
            sAreas.Clear();
            sAreas.Add(new Area { Clip = new Rect(0, 0, Screen.width, Screen.height), Width = Screen.width });
        }

        static Area Top
        {
            get { return sAreas[sAreas.Count - 1]; }
        }

        static void Push(float x, float y, Rect clip, float width, bool clipToParent)
        {
            if (clipToParent)
            {
                Rect p = Top.Clip;
                float x0 = Math.Max(clip.x, p.x);
                float y0 = Math.Max(clip.y, p.y);
                float x1 = Math.Min(clip.x + clip.width, p.x + p.width);
                float y1 = Math.Min(clip.y + clip.height, p.y + p.height);
                clip = new Rect(x0, y0, Math.Max(0, x1 - x0), Math.Max(0, y1 - y0));
            }
            sAreas.Add(new Area { X = x, Y = y, Clip = clip, Width = width });
        }

        static Area Pop()
        {
            Area top = Top;
            if (sAreas.Count > 1)
            {
                sAreas.RemoveAt(sAreas.Count - 1);
            }
            return top;
        }

        static Rect ToAbsolute(Rect r)
        {
            Area a = Top;
            return new Rect(a.X + r.x, a.Y + r.y, r.width, r.height);
        }

        static bool Inside(Rect r, Vector2 p)
        {
            return p.x >= r.x && p.x < r.x + r.width && p.y >= r.y && p.y < r.y + r.height;
        }

        // True when the left button went down this frame on the visible part of abs and no control took the click yet.
        static bool Clicked(Rect abs)
        {
            if (!sMouseDown || sClickUsed || !Inside(abs, sMouse) || !Inside(Top.Clip, sMouse))
            {
                return false;
            }
            sClickUsed = true;
            return true;
        }

        // ---- record ----

        static int Round(float v)
        {
            return (int)Math.Round(v, MidpointRounding.AwayFromZero);
        }

        static string Format(Rect r)
        {
            return "(" + Round(r.x) + ", " + Round(r.y) + ", " + Round(r.width) + ", " + Round(r.height) + ")";
        }

        static string TextureText(Texture image)
        {
            return image == null ? "[texture null]" : "[texture " + image.width + "x" + image.height + "]";
        }

        // Records what shows of a control: its rect cut to the open window, group or scroll view.
        static void Record(string kind, string text, Rect abs, string suffix = "")
        {
            Rect clip = Top.Clip;
            float x = Mathf.Max(abs.x, clip.x);
            float y = Mathf.Max(abs.y, clip.y);
            var shown = new Rect(x, y, Mathf.Max(0, Mathf.Min(abs.xMax, clip.xMax) - x), Mathf.Max(0, Mathf.Min(abs.yMax, clip.yMax) - y));
            sLines.Add(new string(' ', sIndent * 2) + kind + " \"" + text + "\" " + Format(shown) + suffix);
        }

        // ---- windows, groups, scroll views ----

        // As in the engine, a window's function runs after every OnGUI of the frame, so what it changes in the
        // caller's rect while it runs survives into the next frame; a drag shows in the rect returned next frame.
        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text)
        {
            Rect moved;
            if (sMovedWindows.TryGetValue(id, out moved))
            {
                sMovedWindows.Remove(id);
                clientRect = moved;
            }
            sPendingWindows.Add(() => RunWindow(id, clientRect, func, text));
            return clientRect;
        }

        static void RunWindow(int id, Rect clientRect, WindowFunction func, string text)
        {
            sLines.Add("window '" + text + "' " + Format(clientRect));
            sInWindow = true;
            sWindowId = id;
            sWindowRect = clientRect;
            // Windows live in screen coordinates.
            Push(clientRect.x, clientRect.y, clientRect, clientRect.width, false);
            int depth = sAreas.Count;
            sIndent = 1;
            try
            {
                func(id);
            }
            catch (Exception e)
            {
                // As Engine.Call does for messages: the exception is logged, what the window opened is closed, and
                // the frame goes on.
                StandIn.Errors.Add(e);
                Console.Error.WriteLine(e);
                sAreas.RemoveRange(depth, sAreas.Count - depth);
            }
            sIndent = 0;
            Pop();
            if (!sWindowRect.Equals(clientRect))
            {
                sMovedWindows[id] = sWindowRect;
            }
            sInWindow = false;
        }

        // A press on the window that no control took starts a drag; the window follows the mouse while the button is held.
        public static void DragWindow()
        {
            if (!sInWindow)
            {
                return;
            }
            if (sDragId == sWindowId)
            {
                if (Input.GetMouseButton(0))
                {
                    sWindowRect = new Rect(sWindowRect.x + sMouse.x - sDragLast.x, sWindowRect.y + sMouse.y - sDragLast.y,
                        sWindowRect.width, sWindowRect.height);
                    sDragLast = sMouse;
                }
                else
                {
                    sDragId = null;
                }
            }
            else if (sMouseDown && !sClickUsed && Inside(sWindowRect, sMouse))
            {
                sClickUsed = true;
                sDragId = sWindowId;
                sDragLast = sMouse;
            }
        }

        public static void BeginGroup(Rect position)
        {
            Rect abs = ToAbsolute(position);
            Push(abs.x, abs.y, abs, abs.width, true);
        }

        public static void EndGroup()
        {
            Pop();
        }

        // Content at viewRect's top-left shows at position's top-left when the scroll position is zero. The wheel
        // over the view's visible part scrolls it, 20 pixels a notch (a turn up scrolls up), within its content.
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect, bool alwaysShowHorizontal, bool alwaysShowVertical)
        {
            // alwaysShowHorizontal and alwaysShowVertical are ignored and no scrollbars are drawn
            // or take room, unlike Unity, which draws scrollbars and narrows the visible area for
            // them.
            Rect abs = ToAbsolute(position);
            float wheel = Input.GetAxis("Mouse ScrollWheel");
            if (wheel != 0 && Inside(abs, sMouse) && Inside(Top.Clip, sMouse))
            {
                scrollPosition.y = Math.Max(0, Math.Min(scrollPosition.y - wheel * 20, viewRect.height - position.height));
            }
            Push(abs.x - viewRect.x - scrollPosition.x, abs.y - viewRect.y - scrollPosition.y, abs, viewRect.width, true);
            return scrollPosition;
        }

        public static void EndScrollView()
        {
            Pop();
        }

        // ---- controls ----

        public static void Label(Rect position, string text)
        {
            Record("label", text, ToAbsolute(position));
        }

        public static void Box(Rect position, string text)
        {
            Record("box", text, ToAbsolute(position));
        }

        public static void Box(Rect position, Texture image)
        {
            Record("box", TextureText(image), ToAbsolute(position));
        }

        public static bool Button(Rect position, string text)
        {
            Rect abs = ToAbsolute(position);
            Record("button", text, abs);
            // Returns true on the frame the left button goes down over the button, while Unity's
            // GUI.Button returns true when the button is released over it.
            return Clicked(abs);
        }

        public static bool Button(Rect position, Texture image)
        {
            Rect abs = ToAbsolute(position);
            Record("button", TextureText(image), abs);
            return Clicked(abs);
        }

        public static bool Toggle(Rect position, bool value, string text)
        {
            Rect abs = ToAbsolute(position);
            // The value flips on the frame of the press, while Unity's GUI.Toggle flips it when
            // the button is released over the toggle.
            if (Clicked(abs))
            {
                value = !value;
            }
            Record("toggle", text, abs, value ? " on" : " off");
            return value;
        }

        public static void DrawTexture(Rect position, Texture image)
        {
            Record("texture", TextureText(image), ToAbsolute(position));
        }

        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend, float imageAspect,
            Color color, Vector4 borderWidths, float borderRadius)
        {
            // scaleMode, alphaBlend, imageAspect, color, borderWidths and borderRadius are all
            // ignored, unlike Unity, which uses them to fit, blend, tint and round the drawn
            // texture.
            Record("texture", TextureText(image), ToAbsolute(position));
        }

        public static string TextField(Rect position, string text, int maxLength)
        {
            Rect abs = ToAbsolute(position);
            int index = sFieldCount++;
            text = text ?? "";
            if (Clicked(abs))
            {
                sFocusIndex = index;
                sFocusRect = abs;
                sFocusClaimed = true;
            }
            bool focused = index == sFocusIndex && Math.Abs(abs.x - sFocusRect.x) < 0.5f && Math.Abs(abs.y - sFocusRect.y) < 0.5f
                && Math.Abs(abs.width - sFocusRect.width) < 0.5f && Math.Abs(abs.height - sFocusRect.height) < 0.5f;
            if (focused && sMouseDown && !sFocusClaimed)
            {
                // Clicked elsewhere.
                sFocusIndex = -1;
                focused = false;
            }
            if (focused && !string.IsNullOrEmpty(Input.PendingText))
            {
                var sb = new StringBuilder(text);
                foreach (char c in Input.PendingText)
                {
                    if (c == '\b')
                    {
                        if (sb.Length > 0)
                        {
                            sb.Length--;
                        }
                    }
                    else if (c != '\n' && c != '\r' && (maxLength <= 0 || sb.Length < maxLength))
                    {
                        sb.Append(c);
                    }
                }
                Input.PendingText = "";
                text = sb.ToString();
            }
            Record("textfield", text, abs, focused ? " focused" : "");
            return text;
        }

        // ---- GUILayout: controls stacked top to bottom from the current area's top-left ----

        static float LayoutWidth(GUILayoutOption[] options, float fallback)
        {
            if (options != null)
            {
                foreach (GUILayoutOption option in options)
                {
                    if (option != null)
                    {
                        return option.Width;
                    }
                }
            }
            return fallback;
        }

        internal static Vector2 LayoutBeginScrollView(Vector2 scrollPosition, GUILayoutOption[] options)
        {
            Area a = Top;
            float width = LayoutWidth(options, a.Width);
            float x = a.X;
            float y = a.Y + a.LayoutY;
            float height = Math.Max(0, a.Clip.y + a.Clip.height - y);
            Push(x - scrollPosition.x, y - scrollPosition.y, new Rect(x, y, width, height), width, true);
            return scrollPosition;
        }

        internal static void LayoutEndScrollView()
        {
            Area inner = Pop();
            Top.LayoutY += inner.LayoutY;
        }

        internal static int LayoutSelectionGrid(int selected, string[] texts, int xCount, GUILayoutOption[] options)
        {
            Area a = Top;
            int count = texts == null ? 0 : texts.Length;
            xCount = Math.Max(1, xCount);
            float cellWidth = LayoutWidth(options, a.Width) / xCount;
            var cells = new Rect[count];
            for (int i = 0; i < count; i++)
            {
                cells[i] = new Rect(a.X + (i % xCount) * cellWidth, a.Y + a.LayoutY + (i / xCount) * LayoutRowHeight,
                    cellWidth, LayoutRowHeight);
                if (Clicked(cells[i]))
                {
                    selected = i;
                }
            }
            for (int i = 0; i < count; i++)
            {
                Record("grid", texts[i], cells[i], i == selected ? " selected" : "");
            }
            a.LayoutY += (count + xCount - 1) / xCount * LayoutRowHeight;
            return selected;
        }
    }

    public static class GUILayout
    {
        public static GUILayoutOption Width(float width)
        {
            return new GUILayoutOption(width);
        }

        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options)
        {
            return GUI.LayoutBeginScrollView(scrollPosition, options);
        }

        public static void EndScrollView()
        {
            GUI.LayoutEndScrollView();
        }

        public static int SelectionGrid(int selected, string[] texts, int xCount, params GUILayoutOption[] options)
        {
            return GUI.LayoutSelectionGrid(selected, texts, xCount, options);
        }
    }
}
