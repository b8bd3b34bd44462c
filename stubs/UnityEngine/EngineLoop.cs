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
            foreach (MonoBehaviour behaviour in Running())
            {
                if (!behaviour.started)
                {
                    behaviour.started = true;
                    behaviour.Call("Start");
                }
            }
            foreach (string message in new[] { "Update", "LateUpdate" })
                foreach (MonoBehaviour behaviour in Running())
                    if (behaviour.started)
                        behaviour.Call(message);
        }

        static IEnumerable<MonoBehaviour> Running()
        {
            foreach (GameObject go in scene.ToArray())
                foreach (Component component in go.components.ToArray())
                    if (component is MonoBehaviour behaviour && behaviour.enabled && go.active)
                        yield return behaviour;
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
