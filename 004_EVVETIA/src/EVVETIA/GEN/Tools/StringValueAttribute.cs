using System;

namespace EVVETIA.GEN.Tools
{
    /// <summary>
    /// The display text of an enum member.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class StringValueAttribute : Attribute
    {
        public StringValueAttribute(string value)
        {
            Value = value;
        }

        public string Value { get; }
    }
}
