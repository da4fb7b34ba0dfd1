// Stand-in for the Unity engine's built-in components and services (Transform, Camera, Collider,
// AudioSource, Animator, LayerMask, Cursor, Application, Debug) and the inspector attributes.
// Plain: no renderer, no physics, no sound; positions are not composed through parents.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal readonly List<Transform> children = new();

        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;

        public Transform parent { get; private set; }
        public Transform root => parent == null ? this : parent.root;
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;

        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }

        /// <summary>A child by name, or a descendant by a path of names such as "Panel/Text".</summary>
        public Transform Find(string path) =>
            path.Split('/').Aggregate(this, (t, childName) => t?.children.FirstOrDefault(c => c.name == childName));

        public void Rotate(float xAngle, float yAngle, float zAngle) => rotation = rotation * Quaternion.Euler(xAngle, yAngle, zAngle);
    }

    public class Camera : Behaviour
    {
        public int cullingMask = -1;
    }

    public class Collider : Component
    {
    }

    public class Material : Object
    {
    }

    public class AudioClip : Object
    {
        public float length { get; private set; }

        /// <summary>
        /// Only the name and the length in seconds (samples over frequency) are kept. The channels
        /// and stream arguments are ignored and no sample data is held, whereas Unity's clip also
        /// records its channels.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new() { name = name, length = (float)lengthSamples / frequency };
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public float volume = 1f;
        private bool _playing;
        private double _startedAt;

        /// <summary>A clip plays for its length, on game time, unless it loops.</summary>
        public bool isPlaying => _playing && clip != null && (loop || Time.now < _startedAt + clip.length);

        /// <summary>
        /// The start is taken in scaled game time, so isPlaying stretches or shrinks with
        /// Time.timeScale, whereas Unity's audio playback does not follow Time.timeScale.
        /// </summary>
        public void Play()
        {
            _playing = true;
            _startedAt = Time.now;
        }

        public void Stop() => _playing = false;
    }

    public class Animator : Behaviour
    {
        /// <summary>The state shown once a triggered or played state has run its length.</summary>
        public string defaultState = "Idle";
        public float stateLength = 1f;
        private readonly Dictionary<string, bool> _bools = new();
        private string _state;
        private double _stateEndsAt;

        public void SetBool(string name, bool value) => Alive()._bools[name] = value;

        public bool GetBool(string name) => _bools.TryGetValue(name, out var value) && value;

        /// <summary>
        /// The trigger's name is played at once as a state name. In Unity a trigger is a controller
        /// parameter that a transition consumes.
        /// </summary>
        public void SetTrigger(string name) => Play(name);

        public void Play(string stateName)
        {
            Alive()._state = stateName;
            _stateEndsAt = Time.now + stateLength;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) =>
            new(Time.now < _stateEndsAt ? _state : defaultState, stateLength);

        private Animator Alive() => destroyed ? throw new MissingReferenceException($"The Animator of '{name}' has been destroyed") : this;
    }

    /// <summary>Thrown, as by Unity, when an engine component is used after it was destroyed.</summary>
    public class MissingReferenceException : Exception
    {
        public MissingReferenceException(string message) : base(message)
        {
        }
    }

    public readonly struct AnimatorStateInfo
    {
        private readonly string _name;

        internal AnimatorStateInfo(string name, float length)
        {
            _name = name;
            this.length = length;
        }

        public float length { get; }

        public bool IsName(string name) => _name == name;
    }

    public struct LayerMask
    {
        private static string[] _layers;

        /// <summary>The index of a layer named in ProjectSettings/TagManager.asset, or -1.</summary>
        public static int NameToLayer(string layerName) => Array.IndexOf(_layers ??= ReadLayers(), layerName);

        private static string[] ReadLayers()
        {
            foreach (var start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
            {
                for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                {
                    var path = Path.Combine(dir.FullName, "ProjectSettings", "TagManager.asset");
                    if (!File.Exists(path)) continue;
                    return File.ReadAllLines(path)
                        .SkipWhile(line => line.Trim() != "layers:").Skip(1)
                        .TakeWhile(line => line.StartsWith("  -"))
                        .Select(line => line.Substring(3).Trim()).ToArray();
                }
            }
            // Unity's NameToLayer never reads project files and has no such failure. Here, a
            // missing TagManager.asset above the working and base folders makes the first lookup
            // throw.
            throw new FileNotFoundException("ProjectSettings/TagManager.asset not found");
        }
    }

    public enum CursorLockMode
    {
        None,
        Locked,
        Confined
    }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    public static class Application
    {
        public static event Action quitting;

        /// <summary>
        /// Only the quitting event is raised and the process keeps running, whereas a Unity player
        /// shuts down.
        /// </summary>
        public static void Quit() => quitting?.Invoke();
    }

    /// <summary>Writes to standard error, as a player log.</summary>
    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);

        public static void LogWarning(object message) => Console.Error.WriteLine("Warning: " + message);

        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);

        public static void LogException(Exception exception) => Console.Error.WriteLine("Exception: " + exception);
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SpaceAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
    }
}
