/*
 * Empty marker for properties; NordalioConfig puts it on ConfigPath.
 */
using System;

namespace Nordalio.Config
{
    [AttributeUsage(AttributeTargets.Property)]
    public class NotAttributeAttribute : Attribute
    {

    }
}
