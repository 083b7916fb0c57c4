// Stands in for the Unity editor's asset database (UnityEditor.AssetDatabase): assets are the stand-in's own objects,
// kept in memory by their path; an asset depends on the assets its serialized fields reference (a GameObject's through
// the components of its whole tree, collections and dictionaries through their items).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityEditor
{
    public static class AssetDatabase
    {
        static readonly Dictionary<string, Object> Assets = new Dictionary<string, Object>();

        public static void CreateAsset(Object asset, string path)
        {
            if (!asset) throw new ArgumentNullException(nameof(asset));
            if (!path.StartsWith("Assets/")) throw new ArgumentException("An asset's path starts with Assets/: " + path);
            if (GetAssetPath(asset) != "") throw new ArgumentException(asset + " is already an asset");
            Assets[path] = asset;
        }

        public static string GetAssetPath(Object asset) =>
            asset ? Assets.FirstOrDefault(a => ReferenceEquals(a.Value, asset)).Key ?? "" : "";

        public static Object LoadMainAssetAtPath(string path) => Assets.TryGetValue(path, out var asset) && asset ? asset : null;

        // the given paths first, then what they reference; recursive goes on through what those reference
        public static string[] GetDependencies(string[] pathNames, bool recursive)
        {
            var found = pathNames.Distinct().ToList();
            for (var i = 0; i < found.Count; i++)
                if ((recursive || pathNames.Contains(found[i])) && Assets.TryGetValue(found[i], out var asset) && asset)
                    foreach (var path in References(asset).Select(GetAssetPath))
                        if (path != "" && !found.Contains(path))
                            found.Add(path);
            return found.ToArray();
        }

        static IEnumerable<Object> References(Object asset)
        {
            var parts = asset is GameObject go ? go.GetComponentsInChildren<Component>(true) : new[] { asset };
            return parts.SelectMany(p => Cloning.Fields(p.GetType()).SelectMany(f => Objects(f.GetValue(p))));
        }

        static IEnumerable<Object> Objects(object value) =>
            value is Object o ? new[] { o }
            : value is IDictionary d ? d.Values.Cast<object>().SelectMany(Objects)
            : value is IEnumerable e && !(value is string) ? e.Cast<object>().SelectMany(Objects)
            : Enumerable.Empty<Object>();
    }
}
