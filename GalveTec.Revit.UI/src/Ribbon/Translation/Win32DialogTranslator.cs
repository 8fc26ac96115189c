/*
 * Translates Revit's Win32 dialogs and view-control-bar tooltips inside the current process while
 * they are shown. Start installs one WinEvent hook for show and name-change events. OnWinEvent
 * sends name changes to TranslateChangedText, WPF top-level windows only to the dump, tooltips to
 * TranslateViewBarTooltip, and standard dialogs to a lookup by the root window's title. A dialog
 * found in the dictionary gets its title and its Static, Button and SysLink controls rewritten.
 * Texts with no entry are appended once each to a tab-separated dump file when a dump directory
 * was given. The dictionary, the IsEnabled switch and the dump set are shared static state.
 */
using System.IO;
using System.Runtime.InteropServices;

namespace GalveTec.Revit.UI.Ribbon.Translation;

// Revit's settings dialogs are plain Win32 windows created after first use, so window events
// are observed process-wide and newly shown dialogs are translated as they appear.
// No captions or control text are stored in this class: replacements come from the dictionary.
public static class Win32DialogTranslator
{
    /// <summary>
    /// Holds the Empty dictionary until Start replaces it.
    /// </summary>
    private static RevitRibbonDictionary _dictionary = RevitRibbonDictionary.Empty;
    /// <summary>
    /// Keys are the dialog and text joined by a tab; the control class is not part of the key, so
    /// the same text under two classes is written once.
    /// </summary>
    private static readonly HashSet<string> Dumped = new(StringComparer.Ordinal);

    private const uint EventObjectShow = 0x8002;
    private const uint EventObjectNameChange = 0x800C;
    /// <summary>
    /// With the out-of-context flag, the callback runs on the thread that installed the hook, which
    /// has to pump messages for events to arrive.
    /// </summary>
    private const uint WinEventOutOfContext = 0x0000;
    private static Action<string>? _log;
    private static string? _dumpPath;
    /// <summary>
    /// Kept in a static field so the delegate is not collected while the native hook still calls
    /// it.
    /// </summary>
    private static WinEventDelegate? _callback;
    private static IntPtr _hook;

    private delegate void WinEventDelegate(IntPtr hook, uint eventType, IntPtr hwnd, int idObject, int idChild, uint thread, uint time);

    [DllImport("user32.dll")]
    private static extern IntPtr SetWinEventHook(uint eventMin, uint eventMax, IntPtr module, WinEventDelegate callback, uint processId, uint threadId, uint flags);

    [DllImport("user32.dll")]
    private static extern bool EnumChildWindows(IntPtr parent, EnumProc proc, IntPtr lParam);

    [DllImport("user32.dll")]
    private static extern IntPtr GetAncestor(IntPtr hwnd, uint flags);

    [DllImport("user32.dll")]
    private static extern IntPtr GetParent(IntPtr hwnd);

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern bool SetWindowText(IntPtr hwnd, string text);

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern int GetClassName(IntPtr hwnd, System.Text.StringBuilder name, int max);

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern int GetWindowText(IntPtr hwnd, System.Text.StringBuilder text, int max);

    [DllImport("user32.dll")]
    private static extern int GetWindowTextLength(IntPtr hwnd);

    private const uint GaRoot = 2;

    [DllImport("user32.dll", EntryPoint = "SendMessageW")]
    private static extern IntPtr SendMessage(IntPtr hwnd, int msg, IntPtr wParam, ref ToolInfo info);

    [DllImport("user32.dll", EntryPoint = "SendMessageW")]
    private static extern IntPtr SendMessage(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam);

    private const int TtmGetCurrentToolW = 1083; // TTM_GETCURRENTTOOLW
    private const int TtmUpdateTipTextW = 1081;  // TTM_UPDATETIPTEXTW
    private const int TtmUpdate = 1053;          // TTM_UPDATE
    /// <summary>
    /// When this flag is set, the tool's uId holds the control's window handle.
    /// </summary>
    private const uint TtfIdIsHwnd = 0x0001;

    /// <summary>
    /// The layout must match the native tool-info structure; cbSize is set from Marshal.SizeOf
    /// before each query.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct ToolInfo
    {
        public uint cbSize;
        public uint uFlags;
        public IntPtr hwnd;
        public UIntPtr uId;
        public ToolRect rect;
        public IntPtr hinst;
        public IntPtr lpszText;
        public IntPtr lParam;
        public IntPtr lpReserved;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct ToolRect
    {
        public int Left, Top, Right, Bottom;
    }

    private delegate bool EnumProc(IntPtr hwnd, IntPtr lParam);

    /// <summary>
    /// Can be switched at any time; the hook stays installed and the callback simply returns while
    /// disabled.
    /// </summary>
    public static bool IsEnabled { get; set; }

    public static void Start(RevitRibbonDictionary dictionary, bool enabled, string? dumpDirectory, Action<string>? log)
    {
        // A second Start call is ignored and keeps the first dictionary, log and dump settings.
        if (_hook != IntPtr.Zero) return;
        _dictionary = dictionary;
        _log = log;
        // A null directory turns dumping off; every Dump call then returns at once.
        _dumpPath = dumpDirectory is null ? null : Path.Combine(dumpDirectory, "dialog-dump.tsv");
        IsEnabled = enabled;
        _callback = OnWinEvent;
        // Limited to this process on all of its threads; the range also delivers the events
        // between the two constants, which the callback discards.
        _hook = SetWinEventHook(
            EventObjectShow, EventObjectNameChange, IntPtr.Zero, _callback,
            (uint)Environment.ProcessId, 0, WinEventOutOfContext);
        // Logs the dialog and text counts on success, or a failure message when no hook handle
        // came back.
        log?.Invoke(_hook != IntPtr.Zero
            ? $"Pencere çevirisi (deneme) {(enabled ? "açık" : "kapalı")}: {dictionary.DialogCount} pencere, {dictionary.DialogTextCount} yazı."
            : "Pencere çevirisi başlatılamadı (SetWinEventHook).");
    }

    private static void OnWinEvent(IntPtr hook, uint eventType, IntPtr hwnd, int idObject, int idChild, uint thread, uint time)
    {
        // idObject 0 is OBJID_WINDOW, so events about child objects such as carets or scroll bars
        // are skipped.
        if (!IsEnabled || hwnd == IntPtr.Zero || idObject != 0) return; // OBJID_WINDOW only
        try
        {
            if (eventType == EventObjectNameChange)
            {
                TranslateChangedText(hwnd);
                return;
            }
            if (eventType != EventObjectShow)
            {
                return;
            }
            var cls = ClassName(hwnd);
            var root = GetAncestor(hwnd, GaRoot);
            // Top-level WPF windows are never translated; their titles are only recorded when
            // dumping.
            if (cls.StartsWith("HwndWrapper", StringComparison.Ordinal) && hwnd == root && _dumpPath is not null)
            {
                var wpfText = WindowText(hwnd);
                if (wpfText.Length > 0) Dump(wpfText, "#wpf-window", wpfText);
                return;
            }
            if (cls == "tooltips_class32")
            {
                TranslateViewBarTooltip(hwnd);
                return;
            }
            // #32770 is the standard dialog class; the view control bar shares that class and is
            // excluded.
            if (cls != "#32770" || IsViewControlBar(hwnd)) return;
            // The lookup uses the root window's caption, so a page embedded in a dialog is matched
            // by its top-level title.
            var title = WindowText(root);
            var dialog = _dictionary.Dialog(title);
            if (dialog is null)
            {
                if (_dumpPath is not null && title.Length > 0)
                {
                    // The title is recorded only for the root itself, while embedded pages still
                    // have their controls dumped.
                    if (hwnd == root) Dump(title, "#title", title);
                    DumpChildren(hwnd, title);
                }
                return;
            }
            var (key, translated) = dialog.Value;
            // The title is only written when it differs from the current one.
            SetTitleIfNeeded(root, translated);
            TranslateChildren(hwnd, key);
        }
        catch (Exception ex)
        {
            // Errors are logged instead of escaping the native callback.
            _log?.Invoke($"Pencere çevirisi hatası: {ex.Message}");
        }
    }

    private static void TranslateChildren(IntPtr parent, string dialogKey)
    {
        // EnumChildWindows also visits nested descendants; returning true keeps the enumeration
        // going.
        EnumChildWindows(parent, (child, _) =>
        {
            var cls = ClassName(child);
            if (cls is "Static" or "Button" or "SysLink") TranslateControl(child, cls, dialogKey);
            return true;
        }, IntPtr.Zero);
    }

    // Dictionary misses are written to dialog-dump.tsv with their dialog, control class, and text.
    private static void DumpChildren(IntPtr parent, string dialogKey)
    {
        EnumChildWindows(parent, (child, _) =>
        {
            var cls = ClassName(child);
            if (cls is "Static" or "Button" or "SysLink")
            {
                // Ampersands mark mnemonics in Win32 labels and are removed, so "&OK" becomes "OK"
                // before the lookup.
                var text = WindowText(child).Replace("&", "");
                if (!string.IsNullOrWhiteSpace(text) && _dictionary.DialogText(text) is null)
                    Dump(dialogKey, cls, text);
            }
            return true;
        }, IntPtr.Zero);
    }

    private static bool IsViewControlBar(IntPtr hwnd)
    {
        // Example: "{a}{b}" passes every check below, while "{a}" has no "}{" and fails.
        if (hwnd == IntPtr.Zero || ClassName(hwnd) != "#32770") return false;
        var text = WindowText(hwnd);
        // The view control bar is a #32770 whose text is brace-delimited ({…}{…}…).
        return text.Length > 4 && text[0] == '{' && text[^1] == '}' && text.Contains("}{", StringComparison.Ordinal);
    }

    // Replaces the text of a tooltip shown for a view control bar button with its
    // translation from the dictionary.
    private static void TranslateViewBarTooltip(IntPtr tooltip)
    {
        var info = new ToolInfo{cbSize = (uint)Marshal.SizeOf<ToolInfo>()};
        // A zero result means the tooltip has no current tool, so there is nothing to translate.
        if (SendMessage(tooltip, TtmGetCurrentToolW, IntPtr.Zero, ref info) == IntPtr.Zero) return;
        // Without the handle flag, the tool is identified by the hwnd field instead of uId.
        var forHwnd = (info.uFlags & TtfIdIsHwnd) == 0 ? info.hwnd : (IntPtr)info.uId.ToUInt64();
        if (!IsViewControlBar(GetParent(forHwnd))) return;
        var text = WindowText(forHwnd);
        if (string.IsNullOrWhiteSpace(text)) return;
        var translated = _dictionary.ViewBarText(text);
        if (translated is null)
        {
            // Texts containing digits (such as scales) are not dumped.
            if (!text.Any(char.IsDigit)) Dump("#viewbar", "Button", text);
            return;
        }
        // The tool info needs a native string pointer; it is freed only after both synchronous
        // SendMessage calls have returned.
        var pointer = Marshal.StringToHGlobalUni(translated);
        try
        {
            info.lpszText = pointer;
            SendMessage(tooltip, TtmUpdateTipTextW, IntPtr.Zero, ref info);
            // Makes the tooltip redraw its current tool with the new text.
            SendMessage(tooltip, TtmUpdate, IntPtr.Zero, IntPtr.Zero);
        }
        finally
        {
            Marshal.FreeHGlobal(pointer);
        }
    }

    private static void TranslateChangedText(IntPtr hwnd)
    {
        var cls = ClassName(hwnd);
        var root = GetAncestor(hwnd, GaRoot);
        // Controls are only handled when their root dialog's title has a dictionary entry.
        var dialog = _dictionary.Dialog(WindowText(root));
        if (dialog is null) return;
        var (key, translated) = dialog.Value;
        // A name change on the dialog itself re-applies the translated title.
        if (hwnd == root && cls == "#32770") { SetTitleIfNeeded(root, translated); return; }
        if (cls is not ("Static" or "Button" or "SysLink")) return;
        TranslateControl(hwnd, cls, key);
    }

    private static void TranslateControl(IntPtr hwnd, string cls, string dialogKey)
    {
        // The original keeps its ampersands so it can be compared with the translation and checked
        // against known translations.
        var original = WindowText(hwnd);
        if (string.IsNullOrWhiteSpace(original)) return;
        var cleaned = original.Replace("&", "");
        var translated = _dictionary.DialogText(cleaned);
        if (translated is not null)
        {
            // A translation identical to the original is not written again.
            if (translated != original) SetText(hwnd, translated);
        }
        else if (!_dictionary.IsDialogTranslation(original))
        {
            // Texts that are already a known translation are not reported as misses.
            Dump(dialogKey, cls, cleaned);
        }
    }

    private static void SetText(IntPtr hwnd, string text) => SetWindowText(hwnd, text);

    private static void SetTitleIfNeeded(IntPtr root, string title)
    {
        if (!string.Equals(WindowText(root), title, StringComparison.Ordinal))
            SetText(root, title);
    }

    private static void Dump(string dialog, string cls, string text)
    {
        // Set.Add returns false for a pair already seen, so each dialog and text pair is written
        // once per run, even when a write failed.
        if (_dumpPath is null || !Dumped.Add(dialog + "\t" + text)) return;
        try
        {
            // The header row is written only when the file does not exist yet; both writes use
            // UTF-8 without a byte-order mark.
            if (!File.Exists(_dumpPath))
                File.WriteAllText(_dumpPath, "dialog\tclass\ttext\n", new System.Text.UTF8Encoding(false));
            // Carriage returns are dropped and line feeds escaped, so "A\r\nB" is written as A\nB
            // on a single line of the file.
            File.AppendAllText(_dumpPath, $"{dialog}\t{cls}\t{text.Replace("\r", "").Replace("\n", "\\n")}\n", new System.Text.UTF8Encoding(false));
        }
        catch (IOException)
        {
            // The dump is a development convenience; ignore read-only or full directories.
        }
    }

    private static string ClassName(IntPtr hwnd)
    {
        // Class names longer than the 64-character buffer are truncated.
        var sb = new System.Text.StringBuilder(64);
        GetClassName(hwnd, sb, sb.Capacity);
        return sb.ToString();
    }

    private static string WindowText(IntPtr hwnd)
    {
        // The reported length excludes the terminating null, hence the extra slot in the buffer.
        var length = GetWindowTextLength(hwnd);
        if (length <= 0) return "";
        var sb = new System.Text.StringBuilder(length + 1);
        GetWindowText(hwnd, sb, sb.Capacity);
        return sb.ToString();
    }
}
