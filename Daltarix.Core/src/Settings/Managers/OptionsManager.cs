using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Daltarix.Core.Settings.Infrastructure;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Daltarix.Core.Settings.Managers
{
    /// <summary>
    /// OptionsManager class holder
    /// </summary>
    public static class OptionsManager
    {
        /// <summary>
        /// Type map
        /// </summary>
        private static readonly Dictionary<Type, object> Map = new Dictionary<Type, object>();
        
        /// <summary>
        /// Daltarix option attribute type holder
        /// </summary>
        private static readonly Type OptionAttributeType = typeof(DaltarixOptionAttribute);
        
        /// <summary>
        /// Settings file name
        /// </summary>
        public const string SettingsFileName = @"settings.json";

        /// <summary>
        /// Initializes mapping with configuration
        /// </summary>
        public static void Initialize()
        {
            // Only types in the assembly that calls this method are scanned, so it has to be
            // called from the assembly that declares the option classes, not through a helper in
            // another assembly.
            var types = Assembly.GetCallingAssembly().GetTypes().Where(type => type.IsDefined(OptionAttributeType)).ToList();

            if (!types.Any())
            {
                throw new InvalidOperationException("No types found matching with DaltarixOptionAttribute attribute.");
            }

            // The file is read once, so later edits to it on disk are not seen until the next
            // call.
            var settingsFilePath = GetSettingsFilePath();
            var root = JObject.Parse(File.ReadAllText(settingsFilePath));

            foreach (var type in types)
            {
                var daltarixOptionAttribute = type.GetCustomAttribute<DaltarixOptionAttribute>();

                if (!string.IsNullOrEmpty(daltarixOptionAttribute.SectionName))
                {
                    // A section that is missing, or that holds something other than a JSON object,
                    // is skipped without error, and GetOptions then returns null for that type.
                    var jsonOptions = root[daltarixOptionAttribute.SectionName] as JObject;

                    if (jsonOptions != null)
                    {
                        // Add throws on a type that is already mapped, so a second call to
                        // Initialize fails unless a section is missing or every mapped section is
                        // absent.
                        Map.Add(type, jsonOptions.ToObject(type));
                    }
                }
            }
        }

        /// <summary>
        /// Specific section options getter
        /// </summary>
        /// <typeparam name="T">Type of the section</typeparam>
        /// <returns>Options of the specific type based on the type passed as generic</returns>
        public static T GetOptions<T>() where T : class 
        {
            return (T)GetOptions(typeof(T));
        }

        /// <summary> 
        /// Specific section options getter
        /// </summary>
        /// <param name="type">Section type to be retrieved</param>
        /// <returns>Options of the specific type based on the type passed as generic</returns>
        public static object GetOptions(Type type)
        {
            if (!Map.ContainsKey(type))
            {
                return null;
            }
            
            return Map[type];
        }

        /// <summary>
        /// Updates specific option by given class type and serialized object.
        /// </summary>
        /// <param name="sectionName">Section name</param>
        /// <param name="options">Serialized object options</param>
        public static void UpdateOptions(string sectionName, object options)
        {
            // Matching is ordinal and case-sensitive, and only types loaded by Initialize can be
            // found. An unknown section name is ignored.
            var entry = Map.FirstOrDefault(pair => string.Equals(GetSectionName(pair.Key), sectionName));
            // KeyValuePair is a struct, so a miss comes back as a pair with a null key, and this
            // comparison is how it is detected.
            if (entry.Equals(default(KeyValuePair<Type, object>)))
            {
                return;
            }

            // The given object is stored as it is, with no check against the mapped type. A
            // mismatched type makes the cast in GetOptions<T> throw.
            Map[entry.Key] = options;
        }
        
        /// <summary>
        /// Saves current options to the configuration file
        /// </summary>
        public static void Save()
        {
            // The file is rebuilt only from mapped sections, so any other top-level keys in the
            // settings file are lost on save.
            var root = new JObject();
            foreach (var pair in Map)
            {
                var sectionName = GetSectionName(pair.Key);
                // JObject.FromObject throws if a stored value serializes to something other than
                // an object, such as null.
                root.Add(sectionName, JObject.FromObject(pair.Value));
            }
            
            File.WriteAllText(GetSettingsFilePath(), root.ToString(Formatting.Indented));
        }

        /// <summary>
        /// Gets settings file name
        /// </summary>
        /// <returns>Settings file name</returns>
        /// <exception cref="DirectoryNotFoundException">Directory not found</exception>
        /// <exception cref="FileNotFoundException">File not found</exception>
        private static string GetSettingsFilePath()
        {
            // The calling assembly here is always OptionsManager's own assembly, so the file is
            // looked for beside this library.
            var directoryName = Path.GetDirectoryName(Assembly.GetCallingAssembly().Location);
            
            if (string.IsNullOrEmpty(directoryName))
            {
                throw new DirectoryNotFoundException("Execution directory not found.");
            }
            
            var settingsFilePath = Path.Combine(directoryName, SettingsFileName);

            // The file has to exist already, even for Save, which would otherwise create it.
            if (!File.Exists(settingsFilePath))
            {
                throw new FileNotFoundException($"Settings file not found under path: {settingsFilePath}.");
            }
            
            return settingsFilePath;
        }

        /// <summary>
        /// Finds section name by passed matching object
        /// </summary>
        /// <param name="type">Type to match against section name</param>
        /// <returns>Section name</returns>
        private static string GetSectionName(Type type)
        {
            return type.GetCustomAttribute<DaltarixOptionAttribute>().SectionName;
        }
    }
}
