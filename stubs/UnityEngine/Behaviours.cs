// A plain stand-in for the Unity engine, not the engine itself: the frame loop, behaviours with their
// coroutines and repeated calls, frame time, and the animator and UI components that the bots set.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// The engine's part: the scene's objects and the frame loop. A scene is built with new GameObject
    /// and AddComponent, then run by calling Frame once a frame.
    /// </summary>
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<(Object obj, float time)> destroyQueue = new List<(Object, float)>();

        /// <summary>
        /// Calls Start once, then Update, on every behaviour of an active scene object, then steps their
        /// coroutines and repeated calls, then carries out the destroys that are due.
        /// </summary>
        public static void Frame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            List<MonoBehaviour> behaviours = objects.SelectMany(o => o.components).OfType<MonoBehaviour>().ToList();

            foreach (MonoBehaviour behaviour in behaviours.Where(b => !b.started && b.gameObject.activeInHierarchy))
            {
                behaviour.started = true;
                behaviour.Call("Start");
            }

            foreach (MonoBehaviour behaviour in behaviours.Where(b => b.started && b.gameObject.activeInHierarchy))
                behaviour.Call("Update");

            foreach (MonoBehaviour behaviour in behaviours.Where(b => b.started && b.gameObject.activeInHierarchy))
                behaviour.Tick();

            foreach (var due in destroyQueue.Where(d => d.time <= Time.time).ToList())
            {
                destroyQueue.Remove(due);
                if (due.obj is GameObject gameObject)
                {
                    gameObject.transform.parent = null;
                    Leave(gameObject, true);
                }
                else if (due.obj is Component component)
                {
                    component.destroyed = true;
                    component.gameObject.components.Remove(component);
                }
            }
        }

        /// <summary>Takes the object out of the scene, to be copied in by Instantiate.</summary>
        public static GameObject Prefab(GameObject gameObject)
        {
            Leave(gameObject, false);
            return gameObject;
        }

        /// <summary>Empties the scene and sets frame time back to 0.</summary>
        public static void Clear()
        {
            objects.Clear();
            destroyQueue.Clear();
            Time.time = 0;
        }

        static void Leave(GameObject gameObject, bool destroy)
        {
            objects.Remove(gameObject);
            if (destroy)
            {
                gameObject.destroyed = true;
                gameObject.components.ForEach(c => c.destroyed = true);
            }
            foreach (Transform child in gameObject.transform)
                Leave(child.gameObject, destroy);
        }
    }

    public class MonoBehaviour : Component
    {
        internal bool started;
        List<(IEnumerator routine, float wake)> routines = new List<(IEnumerator, float)>();
        List<(string method, float next, float every)> invokes = new List<(string, float, float)>();

        /// <summary>Runs the routine up to its first yield, then on from there once its WaitForSeconds is over.</summary>
        public void StartCoroutine(IEnumerator routine)
        {
            if (routine.MoveNext())
                routines.Add((routine, Time.time + ((routine.Current as WaitForSeconds)?.seconds ?? 0)));
        }

        /// <summary>Calls the method by name after time seconds, then every repeatRate seconds.</summary>
        public void InvokeRepeating(string methodName, float time, float repeatRate) =>
            invokes.Add((methodName, Time.time + time, repeatRate));

        internal void Call(string methodName) =>
            GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, System.Type.EmptyTypes)
                ?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);

        internal void Tick()
        {
            foreach (var waiting in routines.Where(r => r.wake <= Time.time).ToList())
            {
                routines.Remove(waiting);
                StartCoroutine(waiting.routine);
            }

            for (int i = 0; i < invokes.Count; i++)
            {
                if (invokes[i].next > Time.time)
                    continue;
                Call(invokes[i].method);
                invokes[i] = (invokes[i].method, invokes[i].next + invokes[i].every, invokes[i].every);
            }
        }

        internal override Component Copy(GameObject owner)
        {
            MonoBehaviour copy = (MonoBehaviour)base.Copy(owner);
            copy.started = false;
            copy.routines = new List<(IEnumerator, float)>();
            copy.invokes = new List<(string, float, float)>();
            return copy;
        }
    }

    public static class Time
    {
        /// <summary>The length of the current frame, in seconds.</summary>
        public static float deltaTime { get; internal set; }

        internal static float time;
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    /// <summary>Keeps the values set on it; plays nothing.</summary>
    public class Animator : Component
    {
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        readonly Dictionary<int, float> layerWeights = new Dictionary<int, float>();

        public void SetBool(string name, bool value) => bools[name] = value;

        public bool GetBool(string name) => bools.GetValueOrDefault(name);

        public void SetLayerWeight(int layerIndex, float weight) => layerWeights[layerIndex] = weight;

        public float GetLayerWeight(int layerIndex) => layerWeights.GetValueOrDefault(layerIndex);
    }

    public class CanvasGroup : Component
    {
        public float alpha = 1;
    }
}

namespace UnityEngine.UI
{
    /// <summary>Holds its text; draws nothing.</summary>
    public class Text : Component
    {
        public string text;
    }
}
