/*
 * Property-only attribute that records another member's name as a plain string; it neither
 * resolves nor checks that member.
 */
using System;

namespace GalveTec.Contracts.Commands
{
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class SettingOptionsFromAttribute : Attribute
    {
        public SettingOptionsFromAttribute(string sourceMember)
        {
            SourceMember = sourceMember;
        }

        public string SourceMember { get; }
    }
}
