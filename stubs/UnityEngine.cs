// Stand-in for the Unity engine (UnityEngine), a host that can't be had here: only the members
// that the plug-in and the start call. It does the engine's part for real: live components,
// Awake and Start, frames on a game clock, coroutines, and IMGUI calls that print what they draw.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        internal static readonly List<Object> Live = new List<Object>();

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return Live.OfType<T>().ToArray();
        }
    }

    public class Component : Object
    {
    }

    public class GameObject : Object
    {
        /// <summary>Creates the component live; a MonoBehaviour's Awake runs at once.</summary>
        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T();
            Live.Add(component);
            if (component is MonoBehaviour behaviour) behaviour.Created();
            return component;
        }
    }

    public class MonoBehaviour : Component
    {
        private static readonly List<MonoBehaviour> NotStarted = new List<MonoBehaviour>();
        private static readonly List<(IEnumerator routine, float resumeAt)> Coroutines =
            new List<(IEnumerator routine, float resumeAt)>();

        internal void Created()
        {
            Message("Awake");
            NotStarted.Add(this);
        }

        private void Message(string name)
        {
            GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?.Invoke(this, null);
        }

        /// <summary>Runs the routine up to its first yield, then on the frames the engine runs.</summary>
        public void StartCoroutine(IEnumerator routine)
        {
            Resume(routine);
        }

        private static void Resume(IEnumerator routine)
        {
            if (!routine.MoveNext()) return;
            var wait = routine.Current as WaitForSeconds;
            Coroutines.Add((routine, PlayerLoop.time + (wait == null ? 0f : wait.seconds)));
        }

        internal static void Frame(float deltaTime)
        {
            var starting = NotStarted.ToArray();
            NotStarted.Clear();
            foreach (var behaviour in starting) behaviour.Message("Start");

            PlayerLoop.time += deltaTime;
            var due = Coroutines.Where(c => c.resumeAt <= PlayerLoop.time).ToArray();
            Coroutines.RemoveAll(c => c.resumeAt <= PlayerLoop.time);
            foreach (var c in due) Resume(c.routine);
        }
    }

    /// <summary>
    /// Stand-in for the engine's own loop, which the host calls: each frame runs Start for new
    /// behaviours, lets the frame's game time pass, then resumes the coroutines that are due.
    /// </summary>
    public static class PlayerLoop
    {
        // A power of two, so that game time adds up exactly.
        private const float FrameLength = 1f / 64;

        internal static float time;

        public static void Run(float seconds)
        {
            for (int i = (int)Math.Round(seconds / FrameLength); i > 0; i--) MonoBehaviour.Frame(FrameLength);
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    /// <summary>Where an IMGUI control goes; nothing here lays controls out, so it is not kept.</summary>
    public struct Rect
    {
        public Rect(float x, float y, float width, float height)
        {
        }
    }

    public class GUIContent
    {
        public string text;

        public GUIContent(string text)
        {
            this.text = text;
        }
    }

    /// <summary>IMGUI: draws by printing the text; nothing is clicked here, so Button is false.</summary>
    public static class GUI
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Label(Rect position, string text) => Draw("GUI.Label", text);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Label(Rect position, GUIContent content) => Draw("GUI.Label", content.text);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool Button(Rect position, string text) => Draw("GUI.Button", text);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool Button(Rect position, GUIContent content) => Draw("GUI.Button", content.text);

        internal static bool Draw(string control, string text)
        {
            Console.WriteLine(control + ": " + text);
            return false;
        }
    }

    public static class GUILayout
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Label(string text) => GUI.Draw("GUILayout.Label", text);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Label(GUIContent content) => GUI.Draw("GUILayout.Label", content.text);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool Button(string text) => GUI.Draw("GUILayout.Button", text);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool Button(GUIContent content) => GUI.Draw("GUILayout.Button", content.text);
    }
}
