using System;

namespace Common.Nexus
{
    /// <summary>
    /// Marks the format version from which a member is serialized (and, with two numbers, the
    /// version from which it is dropped; 0 = still present).
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class VersionAttribute : Attribute
    {
        public readonly int Since;
        public readonly int Until;

        public VersionAttribute(int since, int until = 0)
        {
            Since = since;
            Until = until;
        }
    }

    /// <summary>
    /// Marks a plain data type that is serialized as a whole.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public class DtoAttribute : Attribute
    {
    }
}
