/*
 * Property-only attribute that stores one separator string, unchanged, in Separator; it contains
 * no other logic.
 */
using System;

namespace GalveTec.Contracts.Commands
{
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class SettingInlineAttribute : Attribute
    {
        public SettingInlineAttribute(string separator)
        {
            Separator = separator;
        }

        public string Separator { get; }
    }
}
