// Stand-in for the Unity engine: the host's loop, which Unity runs over the loaded scene.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class EngineLoop
    {
        internal static readonly List<GameObject> scene = new List<GameObject>();

        /// <summary>
        /// One frame as Unity runs it: Start on each enabled behaviour that has not started, then
        /// Update, then LateUpdate, on the enabled behaviours of active GameObjects.
        /// </summary>
        public static void RunFrame()
        {
            foreach (string message in new[] { "Start", "Update", "LateUpdate" })
            {
                foreach (GameObject go in scene.ToArray())
                {
                    foreach (Component component in go.components.ToArray())
                    {
                        MonoBehaviour behaviour = component as MonoBehaviour;
                        if (behaviour == null || !behaviour.enabled || !go.active || (message == "Start") == behaviour.started)
                            continue;
                        behaviour.started = true;
                        behaviour.Call(message);
                    }
                }
            }
        }

        /// <summary>Empties the scene, so that a run or a test starts from nothing.</summary>
        public static void Clear()
        {
            scene.Clear();
            Gizmos.drawn.Clear();
            Input.touches = new Touch[0];
            Input.buttonsDown.Clear();
        }
    }
}
