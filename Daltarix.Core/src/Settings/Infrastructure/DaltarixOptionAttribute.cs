using System;

namespace Daltarix.Core.Settings.Infrastructure
{
    /// <summary>
    /// Daltarix option attribute for settings configuration class.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class DaltarixOptionAttribute : Attribute
    {
        /// <summary>
        /// Gets or sets section name
        /// </summary>
        public string SectionName { get; set; }
    }
}
