// Stand-in for the BepInEx loader's plug-in API (BepInEx, BepInEx.Configuration): the plug-in base
// class with its config file, and the attributes that describe a plug-in. The config file is
// BepInEx/config/<plug-in GUID>.cfg under the working folder, with [Section] headers and Key = value
// lines; a bound entry reads its stored value back, and setting it saves the file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID, Name, Version;
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; this.Version = Version; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }
        public string DependencyGUID;
        public DependencyFlags Flags;
        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency) { this.DependencyGUID = DependencyGUID; this.Flags = Flags; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInProcess : Attribute
    {
        public string ProcessName;
        public BepInProcess(string ProcessName) => this.ProcessName = ProcessName;
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        public ConfigFile Config { get; }

        protected BaseUnityPlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>();
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
        }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        class Line { public string Section, Key, Value, Description; }

        readonly List<Line> lines = new List<Line>();
        public string ConfigFilePath { get; }

        public ConfigFile(string path)
        {
            ConfigFilePath = path;
            if (!File.Exists(path)) return;
            var section = "";
            foreach (var raw in File.ReadAllLines(path).Select(l => l.Trim()))
            {
                if (raw.StartsWith("[") && raw.EndsWith("]")) section = raw.Substring(1, raw.Length - 2);
                else if (!raw.StartsWith("#") && raw.Contains('='))
                {
                    var eq = raw.IndexOf('=');
                    lines.Add(new Line { Section = section, Key = raw.Substring(0, eq).Trim(), Value = raw.Substring(eq + 1).Trim() });
                }
            }
        }

        /// <summary>The stored value when the file has one that parses, else the default; the file is saved when that changes it.</summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var line = lines.FirstOrDefault(l => l.Section == section && l.Key == key);
            if (line == null) lines.Add(line = new Line { Section = section, Key = key });
            var value = defaultValue;
            try { if (line.Value != null) value = (T)Convert.ChangeType(line.Value, typeof(T), CultureInfo.InvariantCulture); }
            catch (FormatException) { }
            var entry = new ConfigEntry<T>(this, text => line.Value = text, value);
            var stored = entry.Text;
            if (line.Value == stored && line.Description == description) return entry;
            line.Value = stored;
            line.Description = description;
            Save();
            return entry;
        }

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            var text = new List<string>();
            foreach (var group in lines.GroupBy(l => l.Section))
            {
                text.Add("[" + group.Key + "]");
                foreach (var l in group)
                {
                    // Only the description is written above a key; BepInEx also writes the
                    // setting's type and default value as # lines.
                    if (l.Description != null) text.Add("## " + l.Description);
                    text.Add(l.Key + " = " + l.Value);
                }
                text.Add("");
            }
            File.WriteAllLines(ConfigFilePath, text);
        }
    }

    public class ConfigEntry<T>
    {
        readonly ConfigFile file;
        readonly Action<string> store;
        T value;

        internal ConfigEntry(ConfigFile file, Action<string> store, T value) { this.file = file; this.store = store; this.value = value; }

        internal string Text => value is bool b ? (b ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture);

        public T Value
        {
            get => value;
            set
            {
                this.value = value;
                store(Text);
                file.Save();
            }
        }
    }
}
