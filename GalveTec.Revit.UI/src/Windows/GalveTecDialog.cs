using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;

namespace GalveTec.Revit.UI.Windows;

/// <summary>
/// GalveTec's own message boxes: a question with two buttons and a notice with one, carrying the
/// brand icon and the caller's button texts.
/// </summary>
public static class GalveTecDialog
{
    /// <summary>
    /// True only when the confirm button was chosen; closing the window or Escape is a no. A
    /// destructive question paints the confirm button red and makes the cancel button the
    /// default, so Enter does not confirm it.
    /// </summary>
    public static bool Ask(Window owner, string title, string message, string okText, string cancelText,
        bool destructive = false)
    {
        var window = Build(title, message, okText, cancelText, destructive);
        window.Owner = owner;
        return window.ShowDialog() == true;
    }

    /// <summary>
    /// The same question owned by a native window, such as Revit's main window.
    /// </summary>
    public static bool Ask(IntPtr owner, string title, string message, string okText, string cancelText,
        bool destructive = false)
    {
        var window = Build(title, message, okText, cancelText, destructive);
        new WindowInteropHelper(window).Owner = owner;
        return window.ShowDialog() == true;
    }

    public static void Tell(Window owner, string title, string message, string okText)
    {
        var window = Build(title, message, okText, null, destructive: false);
        window.Owner = owner;
        window.ShowDialog();
    }

    private static Window Build(string title, string message, string okText, string? cancelText, bool destructive)
    {
        var window = new Window
        {
            Title = title,
            Width = 460,
            SizeToContent = SizeToContent.Height,
            ResizeMode = ResizeMode.NoResize,
            ShowInTaskbar = false,
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
        };
        BrandIcon.Apply(window);

        var buttons = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Right,
            Margin = new Thickness(0, 16, 0, 0),
        };
        var ok = new Button
        {
            Content = okText,
            MinWidth = 88,
            Margin = new Thickness(8, 0, 0, 0),
            Padding = new Thickness(12, 4, 12, 4),
            IsDefault = !destructive || cancelText is null,
            IsCancel = cancelText is null,
        };
        if (destructive)
        {
            ok.Background = new SolidColorBrush(Color.FromRgb(0xAF, 0x30, 0x2B));
            ok.Foreground = Brushes.White;
        }
        ok.Click += (_, _) => window.DialogResult = true;
        buttons.Children.Add(ok);
        if (cancelText is not null)
        {
            var cancel = new Button
            {
                Content = cancelText,
                MinWidth = 88,
                Margin = new Thickness(8, 0, 0, 0),
                Padding = new Thickness(12, 4, 12, 4),
                IsCancel = true,
                IsDefault = destructive,
            };
            buttons.Children.Add(cancel);
        }

        var root = new StackPanel { Margin = new Thickness(18) };
        root.Children.Add(new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap });
        root.Children.Add(buttons);
        window.Content = root;
        return window;
    }
}
