// Stand-in for the Godot engine and its Spine extension, which can't be had here: not the engine,
// only the members that the mods and example/ call. A resource pack is read as a zip archive.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace Godot
{
    public class GodotObject
    {
        /// <summary>
        /// The engine class's name: the nearest base type that the engine declares.
        /// </summary>
        public string GetClass()
        {
            var type = GetType();
            while (type.Assembly != typeof(GodotObject).Assembly)
            {
                type = type.BaseType;
            }

            return type.Name;
        }

        public static bool IsInstanceValid(GodotObject instance) => instance != null;
    }

    public class Node : GodotObject
    {
        private readonly List<Node> _children = new();
        private Node _parent;

        public void AddChild(Node node)
        {
            node._parent = this;
            _children.Add(node);
        }

        public Node[] GetChildren() => _children.ToArray();

        public Node GetChild(int idx) => idx < _children.Count ? _children[idx] : null;

        public int GetChildCount() => _children.Count;

        public int GetIndex() => _parent == null ? -1 : _parent._children.IndexOf(this);

        public virtual void _Ready()
        {
        }
    }

    public class Node2D : Node
    {
    }

    public class Resource : GodotObject
    {
        public string ResourcePath { get; internal init; }

        internal string Text { get; init; }
    }

    /// <summary>
    /// Each load gives a new resource: the stand-in keeps no cache, whatever the cache mode.
    /// </summary>
    public static class ResourceLoader
    {
        public enum CacheMode
        {
            Ignore,
            Reuse,
            Replace
        }

        /// <summary>
        /// The text of every entry of the loaded packs, by res:// path.
        /// </summary>
        internal static readonly Dictionary<string, string> Files = new();

        public static Resource Load(string path, string typeHint = null, CacheMode cacheMode = CacheMode.Reuse)
        {
            return Files.TryGetValue(path, out var text) ? new Resource { ResourcePath = path, Text = text } : null;
        }

        public static T Load<T>(string path, string typeHint = null, CacheMode cacheMode = CacheMode.Reuse) where T : class
        {
            return Load(path, typeHint, cacheMode) as T;
        }
    }

    public static class ProjectSettings
    {
        public static bool LoadResourcePack(string pack)
        {
            try
            {
                using var zip = ZipFile.OpenRead(pack);
                foreach (var entry in zip.Entries)
                {
                    using var reader = new StreamReader(entry.Open());
                    ResourceLoader.Files["res://" + entry.FullName] = reader.ReadToEnd();
                }

                return true;
            }
            catch (Exception e) when (e is IOException or InvalidDataException)
            {
                return false;
            }
        }
    }

    public readonly struct Variant
    {
        private readonly object _value;

        private Variant(object value) => _value = value;

        public static implicit operator Variant(GodotObject from) => new(from);

        public GodotObject AsGodotObject() => _value as GodotObject;
    }

    public static class GD
    {
        public static float Randf() => Random.Shared.NextSingle();
    }

    /// <summary>
    /// The Spine extension's sprite node. It keeps what it shows: the skeleton data resource, the
    /// skeleton's animations with their lengths (null when the data builds no skeleton), and the
    /// animation playing with its loop flag, mix and track time.
    /// </summary>
    public class SpineSprite : Node2D
    {
        public Resource SkeletonDataRes { get; private set; }

        public Dictionary<string, float> Animations { get; private set; }

        public string Animation { get; set; }

        public bool Loop { get; set; }

        public float MixDuration { get; set; }

        public float TrackTime { get; set; }

        /// <summary>
        /// The data lists one animation a line, its name and its length in seconds; blank data
        /// builds no skeleton. A new skeleton plays nothing.
        /// </summary>
        public void SetSkeletonDataRes(Resource res)
        {
            SkeletonDataRes = res;
            var lines = res?.Text?.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            Animations = lines is { Length: > 0 }
                ? lines.Select(l => l.Split(' ')).ToDictionary(p => p[0], p => float.Parse(p[1], System.Globalization.CultureInfo.InvariantCulture))
                : null;
            Animation = null;
            Loop = false;
            MixDuration = 0f;
            TrackTime = 0f;
        }

        public bool HasAnimation(string name) => Animations?.ContainsKey(name) == true;
    }
}
