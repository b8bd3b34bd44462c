// Stand-in for the Unity engine: what the device and the editor give Unity (time, screen, input,
// layer names, the console), settable here by the host.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime = 1f / 60;
    }

    public static class Application
    {
        /// <summary>False while the editor works outside play mode.</summary>
        public static bool isPlaying = true;
    }

    public static class Screen
    {
        public static int width = 1920;
        public static int height = 1080;
        /// <summary>0 when the device reports none.</summary>
        public static float dpi = 0;
    }

    public struct Touch
    {
        public Vector2 position;
    }

    public static class Input
    {
        internal static readonly HashSet<string> buttonsDown = new HashSet<string>();

        public static Touch[] touches = new Touch[0];

        public static bool GetButton(string buttonName) { return buttonsDown.Contains(buttonName); }

        /// <summary>For the host: holds or releases a button of the input settings ("Jump", "ToggleDirection").</summary>
        public static void SetButton(string buttonName, bool down)
        {
            if (down)
                buttonsDown.Add(buttonName);
            else
                buttonsDown.Remove(buttonName);
        }
    }

    public static class LayerMask
    {
        /// <summary>Unity's built-in layers, then the project's own.</summary>
        static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "", "", "", "Triggers" };

        public static int NameToLayer(string layerName) { return Array.IndexOf(names, layerName); }
        public static string LayerToName(int layer) { return layer >= 0 && layer < names.Length ? names[layer] : ""; }
    }

    public static class Debug
    {
        public static void LogWarning(object message, Object context = null) { Console.WriteLine("Warning: " + message); }
        public static void LogError(object message, Object context = null) { Console.WriteLine("Error: " + message); }
    }
}
