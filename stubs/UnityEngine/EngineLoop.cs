// Stand-in for Unity's player loop, run by the example: each frame runs the async continuations
// (a SynchronizationContext, as Unity's main thread), Start, Update, the coroutines, then the
// destroys asked for during the frame. Reset clears the world, and the sessions, for a new run.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineLoop
    {
        internal static readonly List<Component> Components = new();
        internal static readonly List<Coroutine> Coroutines = new();
        internal static readonly List<GameObject> ToDestroy = new();
        private static readonly FrameContext Context = new();
        private static readonly Dictionary<(Type, string), MethodInfo> Messages = new();
        private static List<Component> _deferred;

        public static void Frame(float deltaTime)
        {
            SynchronizationContext.SetSynchronizationContext(Context);
            Time.Advance(deltaTime);
            var coroutines = Coroutines.ToList();
            Context.Drain();
            foreach (var behaviour in Behaviours().Where(b => !b.started))
            {
                if (!behaviour.isActiveAndEnabled) continue;
                behaviour.started = true;
                Send(behaviour, "Start");
            }
            foreach (var behaviour in Behaviours().Where(b => b.started))
            {
                if (behaviour.isActiveAndEnabled) Send(behaviour, "Update");
            }
            foreach (var coroutine in coroutines.Where(c => c.Ready))
            {
                if (Coroutines.Contains(coroutine) && !Invoke(coroutine.Step, false)) Coroutines.Remove(coroutine);
            }
            foreach (var gameObject in ToDestroy.ToList()) DestroyImmediate(gameObject);
            ToDestroy.Clear();
        }

        /// <summary>Runs frames of the given length until that much unscaled time has passed.</summary>
        public static void Run(float seconds, float deltaTime = 0.05f)
        {
            for (var frames = (int)Math.Ceiling(seconds / deltaTime - 0.001); frames > 0; frames--) Frame(deltaTime);
        }

        /// <summary>Runs frames paced by the clock until the condition holds or the time is up.</summary>
        public static bool RunUntil(Func<bool> condition, float timeoutSeconds = 30f)
        {
            var clock = Stopwatch.StartNew();
            var last = 0.0;
            while (!condition())
            {
                if (clock.Elapsed.TotalSeconds > timeoutSeconds) return false;
                Thread.Sleep(5);
                var now = clock.Elapsed.TotalSeconds;
                Frame((float)(now - last));
                last = now;
            }
            return true;
        }

        public static void Reset()
        {
            foreach (var component in Components.ToList())
            {
                component.destroyed = true;
                component.gameObject.destroyed = true;
            }
            Components.Clear();
            Coroutines.Clear();
            ToDestroy.Clear();
            Context.Clear();
            Time.Reset();
            SceneManager.Reset();
            InputSystem.InputSystem.Reset();
            Unity.Services.Multiplayer.MultiplayerService.Reset();
            SynchronizationContext.SetSynchronizationContext(Context);
        }

        private static List<MonoBehaviour> Behaviours() =>
            Components.OfType<MonoBehaviour>().Where(b => b.isActiveAndEnabled).ToList();

        internal static void Deferred(Action build)
        {
            var outer = _deferred;
            var woken = _deferred = new List<Component>();
            try
            {
                build();
            }
            finally
            {
                _deferred = outer;
                if (outer != null) outer.AddRange(woken);
                else foreach (var component in woken) Wake(component);
            }
        }

        internal static void Wake(Component component)
        {
            if (_deferred != null)
            {
                _deferred.Add(component);
                return;
            }
            if (component.destroyed || !component.gameObject.activeInHierarchy) return;
            if (!component.awoken)
            {
                component.awoken = true;
                Send(component, "Awake");
            }
            if (component is Behaviour { enabledSelf: true } && component.gameObject.activeInHierarchy) Send(component, "OnEnable");
        }

        internal static void DestroyImmediate(GameObject gameObject)
        {
            if (gameObject.destroyed) return;
            var tree = gameObject.Tree().ToList();
            foreach (var g in tree)
            {
                foreach (var component in g.components.ToList())
                {
                    if (component is Behaviour { awoken: true, enabledSelf: true } && g.activeInHierarchy) Send(component, "OnDisable");
                    if (component.awoken) Send(component, "OnDestroy");
                }
            }
            gameObject.transform.SetParent(null);
            foreach (var g in tree)
            {
                g.destroyed = true;
                foreach (var component in g.components)
                {
                    component.destroyed = true;
                    Components.Remove(component);
                }
            }
            Coroutines.RemoveAll(c => c.owner.destroyed);
        }

        /// <summary>Calls a message method by name, as Unity does, logging what it throws.</summary>
        internal static bool Send(object target, string methodName, object argument = null)
        {
            var method = FindMessage(target.GetType(), methodName);
            if (method == null) return false;
            var arguments = method.GetParameters().Length == 0 ? null : new[] { argument };
            Invoke(() => method.Invoke(target, arguments), null);
            return true;
        }

        private static MethodInfo FindMessage(Type type, string name)
        {
            if (Messages.TryGetValue((type, name), out var found)) return found;
            for (var t = type; t != null && found == null; t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length <= 1);
            }
            return Messages[(type, name)] = found;
        }

        internal static T Invoke<T>(Func<T> action, T onError)
        {
            try
            {
                return action();
            }
            catch (Exception exception)
            {
                Debug.LogException(exception is TargetInvocationException { InnerException: { } inner } ? inner : exception);
                return onError;
            }
        }

        private sealed class FrameContext : SynchronizationContext
        {
            private readonly ConcurrentQueue<(SendOrPostCallback, object)> _posted = new();

            public override void Post(SendOrPostCallback callback, object state) => _posted.Enqueue((callback, state));

            public override SynchronizationContext CreateCopy() => this;

            internal void Drain()
            {
                for (var count = _posted.Count; count > 0 && _posted.TryDequeue(out var item); count--)
                {
                    Invoke(() => { item.Item1(item.Item2); return true; }, false);
                }
            }

            internal void Clear() => _posted.Clear();
        }
    }

    public static class Time
    {
        internal static double now;

        public static float deltaTime { get; private set; }
        public static float timeScale { get; set; } = 1f;

        internal static void Advance(float unscaledDeltaTime)
        {
            // No cap is applied, so one long frame passes whole. Unity also limits deltaTime to
            // Time.maximumDeltaTime, a third of a second by default.
            deltaTime = unscaledDeltaTime * timeScale;
            now += deltaTime;
        }

        internal static void Reset()
        {
            now = 0;
            deltaTime = 0;
            timeScale = 1f;
        }
    }
}
