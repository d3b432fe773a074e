/*
 * Reads settings.json beside the calling assembly and caches each known section as a typed options
 * object, which is later looked up by type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json.Linq;
using xrLauncherUpdater.Domain;

namespace xrLauncherUpdater.Infrastructure
{
    public static class SettingsHelper
    {
        /// <summary>
        /// Maps section names to options types; sections not listed here are ignored.
        /// </summary>
        private static readonly Dictionary<string, Type> SettingsMap = new Dictionary<string, Type>
        {
            ["Application"] = typeof(ApplicationOptions),
        };

        private static readonly Dictionary<Type, object> OptionsMap = new Dictionary<Type, object>();

        public static void Load()
        {
            var assemblyDirectory = Path.GetDirectoryName(Assembly.GetCallingAssembly().Location);
            if (string.IsNullOrEmpty(assemblyDirectory))
            {
                return;
            }

            var json = JObject.Parse(File.ReadAllText(Path.Combine(assemblyDirectory, Constants.SettingsFileName)));

            foreach (var pair in SettingsMap)
            {
                if (json[pair.Key] is JObject section)
                {
                    // Add throws if the type is already present, so Load must be called at most
                    // once.
                    OptionsMap.Add(pair.Value, section.ToObject(pair.Value));
                }
            }
        }

        /// <summary>
        /// Returns null when Load has not run or the section was absent.
        /// </summary>
        public static T GetOptions<T>() where T : class
            => OptionsMap.ContainsKey(typeof(T)) ? (T)OptionsMap[typeof(T)] : null;
    }
}
