/*
 * Attribute for properties and fields that pairs Turkish and English label text into one
 * LocalizedText, with an init-only Multiline flag that defaults to false.
 */
using System;
using GalveTec.Contracts.Localization;

namespace GalveTec.Contracts.Commands
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class SettingLabelAttribute : Attribute
    {
        public SettingLabelAttribute(string tr, string en)
        {
            Text = new LocalizedText(tr, en);
        }

        public LocalizedText Text { get; }

        public bool Multiline { get; init; }
    }
}
