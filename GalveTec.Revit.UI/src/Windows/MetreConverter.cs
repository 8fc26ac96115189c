using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using GalveTec.Core.Levels;

namespace GalveTec.Revit.UI.Windows;

/// <summary>
/// Shows a length held in millimetres as metres with two decimals ("+3,25" signed, "3,25" plain)
/// and reads typed metres back into millimetres. A comma or a point is taken as the decimal mark.
/// </summary>
public sealed class MetreConverter : IValueConverter
{
    /// <summary>Elevations: a plus sign above zero and "±0,00" at zero.</summary>
    public static IValueConverter Signed { get; } = new MetreConverter(signed: true);

    /// <summary>Heights and distances: no sign.</summary>
    public static IValueConverter Plain { get; } = new MetreConverter(signed: false);

    private readonly bool _signed;

    private MetreConverter(bool signed)
    {
        _signed = signed;
    }

    public object Convert(object value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is not double millimetres)
            return value?.ToString() ?? "";
        if (_signed)
            return LevelTable.Metre(millimetres);
        return (millimetres / 1000d).ToString("0.00", culture);
    }

    /// <summary>
    /// Text that is not a number leaves the bound value unchanged.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object? parameter, CultureInfo culture)
    {
        var text = (value as string ?? "").Trim().Replace("±", "").Replace(" ", "").Replace(',', '.');
        return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var metres)
               && double.IsFinite(metres)
            ? Math.Round(metres * 1000d, 3)
            : Binding.DoNothing;
    }
}
