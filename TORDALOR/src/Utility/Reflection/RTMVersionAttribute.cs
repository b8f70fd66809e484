/*
 * Assembly-level attribute that stores a single RTM version string, set once through the
 * constructor and read back through Version; it is COM-visible and not inherited.
 */
using System;
using System.Runtime.InteropServices;

namespace TORDALOR.Utility.Reflection
{
    /// <summary>
    /// RTM версия сборки
    /// </summary>
    [ComVisible(true)]
    [AttributeUsage(AttributeTargets.Assembly, Inherited = false)]
    public sealed class RTMVersionAttribute : Attribute
    {
        /// <summary>
        /// Kept as given, and no version format is parsed.
        /// </summary>
        private string m_RTMVersion;

        public RTMVersionAttribute(string RTMVersion)
        {
            m_RTMVersion = RTMVersion;
        }

        public string Version { get { return m_RTMVersion; } }
    }
}
