/*
 * Attaches a name string to a class through the settable NodeName property, and may be applied
 * only to classes.
 */
using System;

namespace Nordalio.Config
{
    [AttributeUsage(AttributeTargets.Class)]
    public class NodeNameAttribute : Attribute
    {
        public string NodeName { get; set; }

        public NodeNameAttribute(string name)
        {
            NodeName = name;
        }
    }
}
