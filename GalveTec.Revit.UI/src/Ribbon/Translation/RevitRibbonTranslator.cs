/*
 * Translates the host application's own ribbon, application menu, quick access toolbar, help
 * button and open popup text in place, using a dictionary loaded in Start. Start hooks every tab,
 * panel source and item recursively. Each hook registers a retranslate closure and subscribes to
 * collection and property change events, so surfaces added or renamed later are also handled.
 * Apply writes a translation through a setter and records the original and applied value per owner
 * and property in Changes, while the _writing flag keeps that write from looking like an outside
 * change. SetEnabled either replays every retranslate closure or restores recorded originals, and
 * RibbonDump appends each distinct tab, panel and item it sees as a TSV row.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Autodesk.Windows;
using GalveTec.Contracts.Services;

namespace GalveTec.Revit.UI.Ribbon.Translation;

/// <summary>
///     Revit arayüzünü (ribbon sekmeleri, uygulama menüsü, hızlı erişim çubuğu, popup'lar) çevirir — Revit'in kendi arayüzü.
///     Hedef, kendi kurduğumuz UI'lar (TranslatableString) değil; onlar shell tarafından çevrilir.
///
///     Revit'in kendi ribbon'u Autodesk.Windows nesnelerinden oluşur; her öğenin Title/Text/ToolTip
///     özelliği INotifyPropertyChanged ile izlenir.
/// </summary>
public static class RevitRibbonTranslator
{
	/// <summary>
	/// Replaced only when Start loads a dictionary successfully.
	/// </summary>
	private static RevitRibbonDictionary _dictionary = RevitRibbonDictionary.Empty;
	private static Action<string>? _log;
	/// <summary>
	/// Uses reference identity and holds every tab, panel, panel source, item and menu content
	/// already hooked. Add returning false is what stops handlers being subscribed twice when the
	/// same object is reached again through a collection or Source change.
	/// </summary>
	private static readonly HashSet<object> Hooked = new(ReferenceEqualityComparer.Instance);
	/// <summary>
	/// Holds one closure per hooked tab, source or item and is never cleared, so enabling again
	/// replays every surface ever hooked, including removed ones.
	/// </summary>
	private static readonly List<Action> Retranslators = [];
	private static RibbonDump? _dump;
	/// <summary>
	/// Keyed by object reference plus property name, so distinct objects with equal values keep
	/// separate records.
	/// </summary>
	private static readonly Dictionary<(object Owner, string Property), Change> Changes = new(new OwnerPropertyComparer());
	private static bool _enabled;
	/// <summary>
	/// True only while Write runs a setter; the property change handlers check it to ignore the
	/// notification raised by that write.
	/// </summary>
	private static bool _writing;
	public static bool IsStarted { get; private set; }
	public static bool IsEnabled => _enabled;

	/// <summary>Yanında eklenti DLL'leriyle gelen (publish) sözlüğün tipik yolu.</summary>
	public static string DefaultDictionaryPath => Path.Combine(
		Path.GetDirectoryName(typeof(RevitRibbonTranslator).Assembly.Location)!, "Localization", "ribbon.tr.json");

	/// <summary>
	/// Returns false without hooking the ribbon when the dictionary fails to load or no ribbon
	/// exists. A dump that cannot be created is only logged, and translation still starts without
	/// it.
	/// </summary>
	public static bool Start(string dictionaryPath, bool enabled, string? dumpDirectory, Action<string>? log)
	{
		_log = log;
		try
		{
			_dictionary = RevitRibbonDictionary.Load(dictionaryPath);
		}
		catch (Exception ex)
		{
			log?.Invoke("Ribbon sözlüğü yüklenemedi (" + dictionaryPath + "): " + ex.Message);
			return false;
		}

		if (dumpDirectory != null)
			try
			{
				_dump = new RibbonDump(dumpDirectory);
			}
			catch (Exception ex)
			{
				log?.Invoke("Ribbon dökümü başlatılamadı: " + ex.Message);
			}

		var ribbon = ComponentManager.Ribbon;
		if (ribbon == null)
		{
			log?.Invoke("Ribbon çevirisi: AdWindows ribbon'u bulunamadı.");
			return false;
		}

		// Set before hooking because Track translates immediately only when this flag is on.
		_enabled = enabled;
		HookTabs(ribbon.Tabs);
		HookApplicationFrame();
		Win32DialogTranslator.Start(_dictionary, enabled, dumpDirectory, log);
		IsStarted = true;
		log?.Invoke(
			$"Ribbon çevirisi {(enabled ? "açık" : "kapalı")}: {ribbon.Tabs.Count} sekme izleniyor; "
			+ $"sözlük {_dictionary.IdCount} kimlik + {_dictionary.TextCount} metin + {_dictionary.ChromeCount} şablon yazısı.");
		return true;
	}

	private static void HookApplicationFrame()
	{
		Guard("ApplicationMenu", () =>
		{
			var app = ComponentManager.ApplicationMenu;
			if (app == null) return;
			HookMenuContent(app.MenuContent);
			// MenuContent can be replaced after startup; the Hooked check in HookMenuContent keeps
			// the same content from being hooked twice.
			app.PropertyChanged += (_, e) =>
			{
				if (e.PropertyName == "MenuContent") HookMenuContent(app.MenuContent);
			};
			// These buttons sit outside MenuContent, so they are hooked one by one with no owning
			// panel source.
			foreach (var item in new RibbonItem?[] { app.OptionsButton, app.ExitButton, app.RecentDocumentsButton, app.OpenDocumentsButton })
				if (item != null)
					HookItem(null, item);
			// Menu and tooltip popups build their visual text when shown, so their chrome is
			// translated after each opening rather than once at startup.
			app.Opening += (_, _) => TranslateChromeSoon();
			app.SubMenuOpening += (_, _) => TranslateChromeSoon();
		});
		// Hızlı erişim araç çubuğu ve yardım düğmesi de kullanıcının her an bastığı Revit arayüzü.
		Guard("QuickAccessToolBar", () =>
		{
			if (ComponentManager.QuickAccessToolBar?.Items is { } toolBarItems) HookItems(null, toolBarItems);
		});
		Guard("HelpButton", () =>
		{
			if (ComponentManager.HelpButton is { } help) HookItem(null, help);
		});
		ComponentManager.ToolTipOpened += (_, _) => TranslateChromeSoon();
	}

	private static void HookMenuContent(MenuContent? content)
	{
		if (content?.Items is { } items && Hooked.Add(content))
			HookItems(null, items);
	}

	private static void TranslateChromeSoon()
	{
		// Nothing is queued when translation is off or the dictionary has no chrome entries.
		if (!_enabled || _dictionary.ChromeCount == 0) return;
		// Background priority runs after pending layout and render work, so the popup's TextBlocks
		// exist by the time the walk happens; with no current Application nothing is queued.
		System.Windows.Application.Current?.Dispatcher.BeginInvoke(
			System.Windows.Threading.DispatcherPriority.Background, (Action)(() => Guard("chrome", TranslateOpenPopups)));
	}

	/// <summary>
	///     Açık popup ve menü pencerelerindeki (PopupRoot/MenuWindow) şablon yazılarını çevirir.
	/// </summary>
	private static void TranslateOpenPopups()
	{
		foreach (var source in PresentationSource.CurrentSources.Cast<PresentationSource>())
		{
			var root = source.RootVisual;
			// Only popup and menu window roots are walked; every other presentation source, such
			// as the main window, is skipped.
			if (root != null && root.GetType().Name is "PopupRoot" or "MenuWindow")
				TranslateTextBlocks(root, 0);
		}
	}

	private static void TranslateTextBlocks(DependencyObject node, int depth)
	{
		// Caps recursion at 60 levels below the popup root; deeper TextBlocks stay untranslated.
		if (depth > 60) return;
		// Bound TextBlocks are skipped because assigning Text locally would replace their binding.
		if (node is TextBlock { } text && !BindingOperations.IsDataBound(text, TextBlock.TextProperty)
			&& _dictionary.Chrome(text.Text) is { } translated)
			Apply(text, nameof(TextBlock.Text), text.Text, translated, () => text.Text, value => text.Text = value);
		var children = VisualTreeHelper.GetChildrenCount(node);
		for (var index = 0; index < children; index++)
			TranslateTextBlocks(VisualTreeHelper.GetChild(node, index), depth + 1);
	}

	/// <summary>
	///     Dil seçimi değiştiğinde açıkken kaydedilen her çeviri yeniden uygulanır; kapatıldığında
	///     her tanınmış yüzey, uygulama sırasında kaydettiği kendi yazarıyla özgün değerine döndürülür.
	/// </summary>
	public static void SetEnabled(bool enabled)
	{
		// Does nothing before Start or when the state is unchanged, so closures are not replayed
		// twice for the same state.
		if (!IsStarted || enabled == _enabled) return;
		_enabled = enabled;
		Win32DialogTranslator.IsEnabled = enabled;
		if (enabled)
		{
			// Each closure treats whatever value it now finds as the original, since Changes was
			// cleared when translation was turned off.
			foreach (var action in Retranslators)
				action();
		}
		else
		{
			RestoreOriginals();
		}

		_log?.Invoke("Ribbon çevirisi " + (enabled ? "açıldı" : "kapatıldı") + ".");
	}

	/// <summary>
	/// Reverts a value only if it still equals the recorded translation; a failing setter is logged
	/// and the remaining records are still processed.
	/// </summary>
	private static void RestoreOriginals()
	{
		foreach (var change in Changes.Values)
		{
			try
			{
				// Revit kendi değerini daha sonra bilinçli olarak tekrar değiştirdiyse ona dokunma.
				if (change.Read() == change.Applied)
					Write(change.Write, change.Original);
			}
			catch (Exception ex)
			{
				_log?.Invoke("Ribbon çevirisi: özgün yazı geri yüklenemedi: " + ex.Message);
			}
		}

		// Cleared afterwards so a later enable records the values present at that time as
		// originals.
		Changes.Clear();
	}

	private static void HookTabs(RibbonTabCollection tabs)
	{
		foreach (var tab in tabs)
			HookTab(tab);
		// Tabs added after startup are hooked as they arrive; removals are not tracked.
		tabs.CollectionChanged += (_, e) =>
		{
			foreach (var tab in NewItems<RibbonTab>(e))
				HookTab(tab);
		};
	}

	private static void HookTab(RibbonTab tab)
	{
		// Marks the tab hooked before any other check, so a repeat visit returns here at once.
		if (!Hooked.Add(tab)) return;
		// Tabs whose title starts with "GalveTec " are skipped; they are marked hooked first, so
		// they are never looked at again.
		if (tab.Title?.StartsWith("GalveTec ", StringComparison.Ordinal) == true) return;
		_dump?.Tab(tab);
		Track(() => TranslateTab(tab));
		// Sekme adı (otomatik gruplama, bağlam sekmeleri) kurulduktan sonra değişiyor olabiliyor.
		tab.PropertyChanged += (_, e) =>
		{
			// Only Title changes made by others matter; _writing being true means the change came
			// from this class's own Apply.
			if (e.PropertyName != nameof(RibbonTab.Title) || _writing)
				return;
			_dump?.Tab(tab);
			// The old record no longer matches the tab, so the next Apply takes the new title as
			// the original.
			Forget(tab, nameof(RibbonTab.Title));
			if (_enabled)
				TranslateTab(tab);
		};
		HookPanels(tab.Panels);
	}

	private static void HookPanels(RibbonPanelCollection panels)
	{
		foreach (var panel in panels)
			HookPanel(panel);
		panels.CollectionChanged += (_, e) =>
		{
			foreach (var panel in NewItems<RibbonPanel>(e))
				HookPanel(panel);
		};
	}

	private static void HookPanel(RibbonPanel panel)
	{
		if (!Hooked.Add(panel)) return;
		// Source may be null now and set later; the handler below hooks each new source, and
		// HookSource's Hooked check ignores one seen before.
		if (panel.Source is { } source)
			HookSource(panel.Tab, source);
		panel.PropertyChanged += (_, e) =>
		{
			if (e.PropertyName == nameof(RibbonPanel.Source) && panel.Source is { } newSource)
				HookSource(panel.Tab, newSource);
		};
	}

	private static void HookSource(RibbonTab? tab, RibbonPanelSource source)
	{
		if (!Hooked.Add(source)) return;
		_dump?.Panel(tab, source);
		// Registered before its items are hooked, so the panel title is translated ahead of its
		// items.
		Track(() => TranslateSource(source));
		source.PropertyChanged += (_, e) =>
		{
			if (e.PropertyName != nameof(RibbonPanelSource.Title) || _writing)
				return;
			Forget(source, nameof(RibbonPanelSource.Title));
			if (_enabled)
				TranslateSource(source);
		};
		HookItems(source, source.Items);
	}

	/// <summary>
	/// Iterates a ToList copy and keeps only RibbonItem entries. The change handler hooks only
	/// added items, and removed ones stay in Hooked and Retranslators.
	/// </summary>
	private static void HookItems(RibbonPanelSource? source, IEnumerable items)
	{
		// Koleksiyon sonradan doldurulabiliyor; yeni eklenenler de kanca ile yakalanır.
		foreach (var item in items.OfType<RibbonItem>().ToList())
			HookItem(source, item);
		if (items is INotifyCollectionChanged observable)
			observable.CollectionChanged += (_, e) =>
			{
				foreach (var item in NewItems<RibbonItem>(e))
					HookItem(source, item);
			};
	}

	private static void HookItem(RibbonPanelSource? source, RibbonItem item)
	{
		if (!Hooked.Add(item)) return;
		_dump?.Item(source, item);
		Track(() => TranslateItem(item));
		item.PropertyChanged += (_, e) =>
		{
			// Ignores every property except Text and ToolTip, and ignores changes raised by this
			// class's own writes; a new ToolTip object is picked up because TranslateItem reads
			// item.ToolTip again.
			if (e.PropertyName is not (nameof(RibbonItem.Text) or nameof(RibbonItem.ToolTip)) || _writing)
				return;
			Forget(item, e.PropertyName!);
			if (_enabled)
				TranslateItem(item);
		};
		// Popup menüleri (split düğmeler, açılır menüler) oluştuğunda doldurulduğu için açıldıktan
		// sonra eklenen öğelerin çevrilmesi gerekiyor; kalıcı kanca o sonraki eklemeleri yakalar.
		switch (item)
		{
			// Container items: their child collections are hooked with the same panel source as
			// owner, recursively through HookItem.
			case RibbonListButton split:
				HookItems(source, split.Items);
				break;
			case RibbonRowPanel row:
				HookItems(source, row.Items);
				break;
			case RibbonMenuItem { Items: { } menuItems }:
				HookItems(source, menuItems);
				break;
		}
	}

	/// <summary>
	///     İlk kurulum ile sonraki dil değişiklikleri aynı yoldan geçirilsin — ikisi de mevcut değeri
	///     özgün sayıp yeni sözlüğe göre çevirmek demek.
	/// </summary>
	private static void Track(Action translate)
	{
		// Added before running, so the closure is replayed on a later enable even if it throws or
		// finds nothing now.
		Retranslators.Add(translate);
		if (_enabled)
			translate();
	}

	private static void TranslateTab(RibbonTab tab)
	{
		Guard(tab.Id, () =>
		{
			// Titles containing '|' are looked up only through Title; any other title tries the
			// entry for the tab's id first and then falls back to a plain text match.
			var translated = tab.Title?.Contains('|') == true
				? _dictionary.Title(tab.Title)
				: _dictionary.ById(tab.Id)?.For(tab.Title) ?? _dictionary.ByText(tab.Title);
			Apply(tab, nameof(RibbonTab.Title), tab.Title, translated, () => tab.Title, value => tab.Title = value);
		});
	}

	private static void TranslateSource(RibbonPanelSource source)
	{
		Guard(source.Id, () =>
		{
			// Same lookup order as tabs: an id entry for the current title, then a plain text
			// match.
			var translated = _dictionary.ById(source.Id)?.For(source.Title) ?? _dictionary.ByText(source.Title);
			Apply(source, nameof(RibbonPanelSource.Title), source.Title, translated, () => source.Title, value => source.Title = value);
		});
	}

	private static void TranslateItem(RibbonItem item)
	{
		Guard(item.Id, () =>
		{
			var entry = _dictionary.ById(item.Id);
			var text = entry?.For(item.Text) ?? _dictionary.ByText(item.Text);
			if (text != null && item.Text != null)
				text = RevitRibbonDictionary.MatchLineBreaks(item.Text, text);
			if (item.ToolTip is RibbonToolTip { } tip)
			{
				// Tooltip başlığı öğe adıyla aynıysa, öğe adının çevirisiyle aynı çevrilmeli.
				var sameName = tip.Title != null && item.Text != null
					&& RevitRibbonDictionary.Normalize(tip.Title) == RevitRibbonDictionary.Normalize(item.Text);
				// Chooses the tooltip title in order: the entry's own Tip, the item's translated
				// text with newlines turned into spaces when both titles normalise to the same
				// string, the entry's match for the tip title, then a plain text match.
				var tipTitle = entry?.Tip ?? (sameName ? text?.Replace('\n', ' ') : null)
					?? entry?.For(tip.Title) ?? _dictionary.ByText(tip.Title);
				Apply(tip, nameof(RibbonToolTip.Title), tip.Title, tipTitle, () => tip.Title, value => tip.Title = value);
			}

			Apply(item, nameof(RibbonItem.Text), item.Text, text, () => item.Text, value => item.Text = value);
		});
	}

	private static void Apply(object owner, string property, string? current, string? translated,
		Func<string?> read, Action<string?> write)
	{
		// Nothing is written or recorded when either value is null or the translation already
		// equals the current value.
		if (current == null || translated == null || translated == current)
			return;
		// Mevcut değer bizim son yazdığımız çeviriyse özgün değer korunur; değilse mevcut değer özgün sayılır.
		var original = Changes.TryGetValue((owner, property), out var previous) && previous.Applied == current
			? previous.Original
			: current;
		Write(write, translated);
		// Example: current "Wall" translated to "Duvar" records (Wall, Duvar); a later call still
		// seeing "Duvar" with a new translation "Duvar2" records (Wall, Duvar2), so a restore
		// still gives "Wall".
		Changes[(owner, property)] = new Change(original, translated, read, write);
	}

	private static void Forget(object owner, string property) => Changes.Remove((owner, property));

	private static void Write(Action<string?> write, string? value)
	{
		// The flag is static, so any property notification raised synchronously during this setter
		// is ignored; finally clears it even if the setter throws.
		_writing = true;
		try
		{
			write(value);
		}
		finally
		{
			_writing = false;
		}
	}

	/// <summary>
	/// Catches every exception for one surface, so a single failing item neither stops hooking nor
	/// stops the others; the id appears only in the log line.
	/// </summary>
	private static void Guard(string id, Action action)
	{
		try
		{
			action();
		}
		catch (Exception ex)
		{
			_log?.Invoke("Ribbon çevirisi: '" + id + "' çevrilemedi: " + ex.Message);
		}
	}

	/// <summary>
	/// Yields nothing for events without NewItems, such as removals or resets.
	/// </summary>
	private static IEnumerable<T> NewItems<T>(NotifyCollectionChangedEventArgs e) =>
		e.NewItems?.OfType<T>() ?? [];

	/// <summary>
	/// Read and Write are the closures captured at Apply time; RestoreOriginals uses Read to check
	/// the value is unchanged before Write puts Original back.
	/// </summary>
	private sealed record Change(string? Original, string? Applied, Func<string?> Read, Action<string?> Write);

	/// <summary>
	/// Hashes the owner with RuntimeHelpers.GetHashCode and compares it with ReferenceEquals, so
	/// any Equals override on ribbon objects cannot merge two records.
	/// </summary>
	private sealed class OwnerPropertyComparer : IEqualityComparer<(object Owner, string Property)>
	{
		public bool Equals((object Owner, string Property) x, (object Owner, string Property) y) =>
			ReferenceEquals(x.Owner, y.Owner) && x.Property == y.Property;

		public int GetHashCode((object Owner, string Property) key) =>
			HashCode.Combine(RuntimeHelpers.GetHashCode(key.Owner), key.Property);
	}
}

/// <summary>
///     Revit ribbon çevirisini IUiTranslation hizmeti olarak sunar.
/// </summary>
public sealed class RibbonTranslationService : IUiTranslation
{
	/// <summary>
	/// Holds no state of its own; every instance reads and switches the one static translator.
	/// </summary>
	public bool IsEnabled => RevitRibbonTranslator.IsEnabled;
	public void SetEnabled(bool enabled) => RevitRibbonTranslator.SetEnabled(enabled);
}

/// <summary>
///     Sözlük için aday toplama: ribbon sekmelerini, panellerini ve öğelerini TSV dosyasına yazar.
/// </summary>
public sealed class RibbonDump
{
	private readonly string _path;
	/// <summary>
	/// Holds every data row already in the file, so rows written in earlier sessions are not
	/// appended again.
	/// </summary>
	private readonly HashSet<string> _seen = new(StringComparer.Ordinal);

	public RibbonDump(string directory)
	{
		Directory.CreateDirectory(directory);
		_path = Path.Combine(directory, "ribbon-dump.tsv");
		// An existing file keeps its rows and only its header line is skipped when loading; a new
		// file gets the header, written as UTF-8 without a byte order mark.
		if (File.Exists(_path))
			foreach (var line in File.ReadLines(_path).Skip(1))
				_seen.Add(line);
		else
			File.WriteAllText(_path, "kind\towner\tid\ttype\ttext\ttip_title\ttip_content\n", new System.Text.UTF8Encoding(false));
		// The postable command list is rewritten in full each time a dump is created.
		WritePostableIds(Path.Combine(directory, "postable-ids.tsv"));
	}

	public void Tab(RibbonTab tab) => Write("tab", "", tab.Id, "", tab.Title ?? "", "", "");

	public void Panel(RibbonTab? tab, RibbonPanelSource source) =>
		Write("panel", tab?.Id ?? "", source.Id, "", source.Title ?? "", "", "");

	public void Item(RibbonPanelSource? source, RibbonItem item)
	{
		var tip = item.ToolTip as RibbonToolTip;
		Write("item", source?.Id ?? "", item.Id, item.GetType().Name, item.Text ?? "", tip?.Title ?? "", tip?.Content as string ?? "");
	}

	private void Write(string kind, string owner, string id, string type, string text, string tipTitle, string tipContent)
	{
		var row = string.Join('\t', [kind, owner, Clean(id), type, Clean(text), Clean(tipTitle), Clean(tipContent)]);
		// The comparison is on the cleaned row, so a row already seen in this session or an
		// earlier file is dropped.
		if (!_seen.Add(row)) return;
		// Döküm yazılamazsa uygulama durmamalı.
		try
		{
			// Only IOException is swallowed; other exceptions reach the caller's Guard.
			File.AppendAllText(_path, row + "\n", new System.Text.UTF8Encoding(false));
		}
		catch (IOException)
		{
		}
	}

	/// <summary>
	/// Example: "A\r\nB\tC" becomes "A\nB C" with a literal backslash-n, so each value keeps to one
	/// column and each row to one line.
	/// </summary>
	private static string Clean(string? value) => (value ?? "").Replace("\r", "").Replace("\n", "\\n").Replace("\t", " ");

	private static void WritePostableIds(string path)
	{
		var result = new System.Text.StringBuilder("command\tid\n");
		// A lookup that throws or returns null leaves the id column empty for that command.
		foreach (Autodesk.Revit.UI.PostableCommand command in Enum.GetValues<Autodesk.Revit.UI.PostableCommand>())
		{
			string? id = null;
			try
			{
				id = Autodesk.Revit.UI.RevitCommandId.LookupPostableCommandId(command)?.Name;
			}
			catch (Exception)
			{
			}

			result.Append(command).Append('\t').Append(id ?? "").Append('\n');
		}

		File.WriteAllText(path, result.ToString(), new System.Text.UTF8Encoding(false));
	}
}
