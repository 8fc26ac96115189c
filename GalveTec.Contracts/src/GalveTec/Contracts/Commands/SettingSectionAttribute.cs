/*
 * Property-only attribute holding a Turkish/English section title, plus an optional note given
 * through the init-only NoteTr and NoteEn.
 */
using System;
using GalveTec.Contracts.Localization;

namespace GalveTec.Contracts.Commands
{
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class SettingSectionAttribute : Attribute
    {
        public SettingSectionAttribute(string tr, string en)
        {
            Text = new LocalizedText(tr, en);
        }

        public LocalizedText Text { get; }

        public string NoteTr { get; init; }

        public string NoteEn { get; init; }

        /// <summary>
        /// Returns null when neither note is set. Otherwise a missing language borrows the other,
        /// so setting only NoteEn = "Note" gives ("Note", "Note"). A new LocalizedText is built on
        /// every read.
        /// </summary>
        public LocalizedText Note =>
            NoteTr != null || NoteEn != null
                ? new LocalizedText(NoteTr ?? NoteEn ?? "", NoteEn ?? NoteTr ?? "")
                : null;
    }
}
