/*
 * Marks a field, enum members included, with a usage flag and an optional index for UI filtering.
 * AttributeUsage permits fields only, so it cannot be placed on classes or properties.
 */
using System;
using System.Resources;

namespace TORDALOR.Utility.Reflection
{
    /// <summary>
    /// атрибут для простой поддержки UIFilter классов, перечислений, свойств и полей
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, Inherited = false, AllowMultiple = false)]
    public class UIFilterAttribute : Attribute
    {
        public bool Usage { get; private set; }
        /// <summary>
        /// Null when the one-argument constructor is used, which lets readers tell "no index" apart
        /// from index 0.
        /// </summary>
        public int? Index { get; private set; }
        
        public UIFilterAttribute(bool usage, int index)
        {
            Usage = usage;
            Index = index;
        }

        public UIFilterAttribute(bool usage)
        {
            Usage = usage;
        }

    }
}
