using System;

namespace TORDALOR.Crypto
{
    /// <summary>
    /// Marks a method ported from the ATL crypto classes.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor, Inherited = false)]
    internal sealed class DebuggerActiveAttribute : Attribute
    {
    }

    /// <summary>
    /// Names the ATL header a ported method comes from.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor, Inherited = false)]
    internal sealed class DebuggerModuleNameAttribute : Attribute
    {
        public DebuggerModuleNameAttribute(string moduleName)
        {
        }
    }
}
