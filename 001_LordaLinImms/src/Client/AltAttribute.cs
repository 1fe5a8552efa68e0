using System;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// A second code for an enum member, accepted when reading besides its own name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class AltAttribute : Attribute
    {
        public string Value { get; }

        public AltAttribute(string value)
        {
            Value = value;
        }
    }
}
