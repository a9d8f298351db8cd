// Stand-in for the BepInEx mod loader (BepInEx, BepInEx.Configuration): the plug-in attributes,
// BaseUnityPlugin and its settings file. Not BepInEx.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        /// <summary>
        /// The stub keeps only the GUID and drops Name and Version. BepInEx stores both on the
        /// attribute and parses Version as a System.Version.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
        }

        public string GUID { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public enum DependencyFlags
        {
            HardDependency = 1
        }

        public BepInDependency(string DependencyGUID, DependencyFlags Flags)
        {
        }
    }

    // A plug-in's settings live in BepInEx/config/<GUID>.cfg under the game's folder (here, the current one).
    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            string guid = GetType().GetCustomAttribute<BepInPlugin>().GUID;
            Config = new Configuration.ConfigFile(Path.Combine("BepInEx", "config", guid + ".cfg"));
        }

        protected Configuration.ConfigFile Config { get; }
    }
}

namespace BepInEx.Configuration
{
    // Reads the file once; each wrapped setting takes the file's value when there is one, else its
    // default, and the file is written again with every wrapped setting, description and default.
    public class ConfigFile
    {
        private readonly string path;
        private readonly Dictionary<string, string> fileValues = new Dictionary<string, string>();
        private readonly SortedDictionary<string, List<string>> sections = new SortedDictionary<string, List<string>>();

        public ConfigFile(string path)
        {
            this.path = path;
            string section = "";

            foreach (string line in File.Exists(path) ? File.ReadAllLines(path) : new string[0])
            {
                string text = line.Trim();

                if (text.StartsWith("[") && text.EndsWith("]"))
                {
                    section = text.Substring(1, text.Length - 2);
                }
                else if (!text.StartsWith("#") && text.Contains("="))
                {
                    int equals = text.IndexOf('=');
                    fileValues[section + "\n" + text.Substring(0, equals).Trim()] = text.Substring(equals + 1).Trim();
                }
            }
        }

        public ConfigWrapper<T> Wrap<T>(string section, string key, string description, T defaultValue)
        {
            string text;
            T value = fileValues.TryGetValue(section + "\n" + key, out text) ? (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture) : defaultValue;

            if (!sections.ContainsKey(section))
            {
                sections[section] = new List<string>();
            }

            sections[section].AddRange(new[] { "", "# " + description, "# Default value: " + format(defaultValue), key + " = " + format(value) });
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllLines(path, sections.SelectMany(s => new[] { "[" + s.Key + "]" }.Concat(s.Value).Concat(new[] { "" })));

            return new ConfigWrapper<T> { Value = value };
        }

        private static string format(object value)
        {
            return value is bool ? value.ToString().ToLowerInvariant() : Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }

    public class ConfigWrapper<T>
    {
        /// <summary>
        /// Setting Value here only changes this object and leaves the file as it is. BepInEx saves
        /// the config file when a setting changes.
        /// </summary>
        public T Value { get; set; }
    }
}
