/*
 * Turns the text of a GeoJSON parcel into a ParcelPlan whose outline is in millimetres around its
 * own centroid. The public Read parses the text, and the private Read walks one pipeline: find the
 * first feature, take the first ring of its Polygon or MultiPolygon, and drop the repeated closing
 * point. It then checks the mean latitude, picks a zone from the mean longitude, projects every
 * point, orients and measures the outline, shifts and scales it, and prunes near-duplicate
 * vertices. Each rejection returns a failed ParcelReadResult carrying an error kind and usually a
 * detail text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using GalveTec.Core.ProjectInfo;
using GalveTec.Contracts.Geometry;

namespace GalveTec.Core.Parcel;

/// <summary>
/// GeoJSON parsel dosyasından dış halkayı ve öznitelikleri okur, halkayı Türkiye TM projeksiyonuna çevirir
/// ve merkezine göre milimetre cinsinden yerel koordinatlara taşır.
/// </summary>
public static class ParcelGeoJsonReader
{
    /// <summary>
    /// Bundan küçük alanlı (m²) şekil bozuk sayılır.
    /// </summary>
    private const double MinimumAreaM2 = 0.5;

    /// <summary>
    /// Bundan kısa (mm) kenarlar atılır.
    /// </summary>
    private const double MinimumSegmentMm = 2.0;

    public static ParcelReadResult Read(string json)
    {
        JsonDocument document;
        try
        {
            // Malformed text raises JsonException, which is reported as InvalidJson with the
            // parser's message.
            document = JsonDocument.Parse(json);
        }
        catch (JsonException exception)
        {
            return ParcelReadResult.Failed(ParcelReadError.InvalidJson, exception.Message);
        }

        // The document is disposed once the inner Read returns. The inner Read turns everything it
        // keeps into strings and numbers first, so no JsonElement is used after disposal.
        using (document)
        {
            return Read(document.RootElement);
        }
    }

    private static ParcelReadResult Read(JsonElement root)
    {
        // A root that is an array or a scalar can hold neither a collection nor a bare feature, so
        // it is rejected as InvalidJson.
        if (root.ValueKind != JsonValueKind.Object)
        {
            return ParcelReadResult.Failed(ParcelReadError.InvalidJson, $"Kök öğe {root.ValueKind}.");
        }

        if (!TryFindFeature(root, out var feature))
        {
            return ParcelReadResult.Failed(ParcelReadError.NoFeature);
        }

        if (!feature.TryGetProperty("geometry", out var geometry) || geometry.ValueKind != JsonValueKind.Object)
        {
            return ParcelReadResult.Failed(ParcelReadError.UnsupportedGeometry, "geometry yok.");
        }

        if (!TryReadOuterRing(geometry, out var lonLat, out var ringDetail))
        {
            return ParcelReadResult.Failed(ParcelReadError.UnsupportedGeometry, ringDetail);
        }

        // A GeoJSON ring repeats its first position at the end, and removing that copy keeps it
        // from counting as a vertex. A square stored as 5 positions becomes 4 points; an open ring
        // is left as is.
        if (lonLat.Count >= 2 && IsSamePosition(lonLat[0], lonLat[^1]))
        {
            lonLat.RemoveAt(lonLat.Count - 1); // ilk = son
        }

        // Fewer than three points cannot enclose an area; an empty coordinates array also ends
        // here.
        if (lonLat.Count < 3)
        {
            return ParcelReadResult.Failed(ParcelReadError.TooFewPoints, $"{lonLat.Count} nokta.");
        }

        var latitude = lonLat.Average(p => p.Lat);
        // Averaging all vertices gives one representative latitude. The message points to swapped
        // latitude-longitude order as a likely cause of failure.
        if (!TurkishTransverseMercator.IsPlausibleLatitude(latitude))
        {
            return ParcelReadResult.Failed(ParcelReadError.OutsideTurkey,
                $"Ortalama enlem {latitude:F4}° Türkiye'nin dışında (koordinat sırası ters olabilir).");
        }

        int zone;
        try
        {
            // The zone comes from the mean longitude, so every vertex is projected in that one
            // zone. A longitude the helper rejects throws ArgumentOutOfRangeException, which is
            // mapped to OutsideTurkey.
            zone = TurkishTransverseMercator.CentralMeridianFor(lonLat.Average(p => p.Lon));
        }
        catch (ArgumentOutOfRangeException exception)
        {
            return ParcelReadResult.Failed(ParcelReadError.OutsideTurkey, exception.Message);
        }

        var projected = new List<Point2D>(lonLat.Count);
        foreach (var (lon, lat) in lonLat)
        {
            var (x, y) = TurkishTransverseMercator.ToProjected(lon, lat, zone);
            projected.Add(new Point2D(x, y));
        }

        // This is the shoelace area in projected units. The 0.5 threshold treats them as square
        // metres, so slivers and collinear rings fail as DegenerateOutline.
        var area = SignedArea(projected);
        if (Math.Abs(area) < MinimumAreaM2)
        {
            return ParcelReadResult.Failed(ParcelReadError.DegenerateOutline, $"alan {area:F3} m².");
        }

        // A negative signed area means clockwise order. Reversing makes the order
        // counter-clockwise, which Centroid relies on: it divides by the positive area, and
        // clockwise input would flip the sign of the centroid.
        if (area < 0)
        {
            projected.Reverse();
        }

        // After the reversal Math.Abs(area) equals the signed area of this vertex order, as the
        // centroid formula requires.
        var centroid = Centroid(projected, Math.Abs(area));
        // Shifting to the centroid and multiplying by 1000 turns metres into local millimetres. A
        // vertex 12.345 m east and 3.2 m south of the centroid becomes (12345, -3200).
        var local = projected
            .Select(p => new Point2D((p.X - centroid.X) * 1000.0, (p.Y - centroid.Y) * 1000.0))
            .ToList();
        // Pruning runs after scaling because the 2 mm limit is in local units. Removing vertices
        // can leave fewer than three, which is checked next.
        local = DropShortSegments(local);
        if (local.Count < 3)
        {
            return ParcelReadResult.Failed(ParcelReadError.DegenerateOutline, $"Kısa kenarlar atıldıktan sonra {local.Count} köşe kaldı.");
        }

        var plan = new ParcelPlan(
            local,
            centroid.X,
            centroid.Y,
            zone,
            TurkishTransverseMercator.EpsgFor(zone),
            Math.Abs(area),
            ReadAttributes(feature));
        return new ParcelReadResult(plan, ParcelReadError.None, null);
    }

    /// <summary>
    /// Accepts a FeatureCollection, taking its first element that is an object, or a root that
    /// itself has a geometry property. If a features array exists but holds no object, the search
    /// fails without looking at the root. A root that is only a geometry object (type plus
    /// coordinates) is not accepted.
    /// </summary>
    private static bool TryFindFeature(JsonElement root, out JsonElement feature)
    {
        if (root.TryGetProperty("features", out var features) && features.ValueKind == JsonValueKind.Array)
        {
            foreach (var item in features.EnumerateArray())
            {
                if (item.ValueKind == JsonValueKind.Object)
                {
                    feature = item;
                    return true;
                }
            }

            feature = default;
            return false;
        }

        if (root.TryGetProperty("geometry", out _))
        {
            feature = root; // Bare feature.
            return true;
        }

        feature = default;
        return false;
    }

    /// <summary>
    /// Dış halka: geometriden yalnızca <b>ilk</b> halka alınıyor.
    /// </summary>
    /// <param name="ring">Boylam-enlem sırasıyla noktalar.</param>
    /// <param name="detail">Okunamama nedeni.</param>
    private static bool TryReadOuterRing(JsonElement geometry, out List<(double Lon, double Lat)> ring, out string? detail)
    {
        ring = [];
        detail = null;
        var type = geometry.TryGetProperty("type", out var t) ? t.GetString() : null;
        if (!geometry.TryGetProperty("coordinates", out var coordinates) || coordinates.ValueKind != JsonValueKind.Array)
        {
            detail = $"type={type}, coordinates yok.";
            return false;
        }

        // Polygon takes its first ring, and MultiPolygon takes the first ring of its first
        // polygon; holes and further polygons are ignored. Any other type yields a default element
        // of kind Undefined, which is rejected below.
        var array = type switch
        {
            "Polygon" => FirstArray(coordinates),
            "MultiPolygon" => FirstArray(FirstArray(coordinates)),
            _ => default,
        };

        if (array.ValueKind != JsonValueKind.Array)
        {
            detail = $"Desteklenmeyen geometri türü: {type}.";
            return false;
        }

        foreach (var item in array.EnumerateArray())
        {
            // Each position must be an array with at least two entries; a third value such as
            // altitude is ignored.
            if (item.ValueKind != JsonValueKind.Array || item.GetArrayLength() < 2)
            {
                detail = "Koordinat çifti bozuk.";
                return false;
            }

            var pair = item.EnumerateArray().ToArray();
            // Both entries must be JSON numbers, so a quoted value like "29.1" fails here.
            if (!pair[0].TryGetDouble(out var lon) || !pair[1].TryGetDouble(out var lat))
            {
                detail = "Koordinat sayı değil.";
                return false;
            }

            ring.Add((lon, lat));
        }

        return true;
    }

    /// <summary>
    /// Returns the first element of any kind, or default when the input is not an array or is
    /// empty. Because default has kind Undefined, nesting the call as for MultiPolygon passes a
    /// miss straight through.
    /// </summary>
    private static JsonElement FirstArray(JsonElement array)
    {
        if (array.ValueKind != JsonValueKind.Array)
        {
            return default;
        }

        foreach (var item in array.EnumerateArray())
        {
            return item;
        }

        return default;
    }

    /// <summary>
    /// GeoJSON <c>properties</c> kümesinden parsel niteliklerini okur; bulunamayan alan boş kalır,
    /// okunamayan <c>Alan</c> ise <c>null</c>.
    /// </summary>
    private static ParcelAttributes ReadAttributes(JsonElement feature)
    {
        if (!feature.TryGetProperty("properties", out var properties) || properties.ValueKind != JsonValueKind.Object)
        {
            return ParcelAttributes.Empty;
        }

        // The case-insensitive lookup lets "IL", "il" or "Il" match the same alias. If properties
        // repeat a name that differs only in case, the later one wins.
        var fields = new Dictionary<string, JsonElement>(StringComparer.OrdinalIgnoreCase);
        foreach (var property in properties.EnumerateObject())
        {
            fields[property.Name] = property.Value;
        }

        return new ParcelAttributes(
            Text(fields, "Il", "ilAd"),
            Text(fields, "Ilce", "ilceAd"),
            Text(fields, "Mahalle", "mahalleAd"),
            Text(fields, "Ada", "adaNo"),
            Text(fields, "ParselNo", "Parsel", "parselNo"),
            Text(fields, "Nitelik"),
            Text(fields, "Mevkii"),
            Text(fields, "Pafta"),
            Area(fields));
    }

    /// <summary>
    /// Tries the aliases in order and returns the first one that yields non-blank text; "" means
    /// none matched.
    /// </summary>
    private static string Text(IReadOnlyDictionary<string, JsonElement> fields, params string[] names)
    {
        foreach (var name in names)
        {
            if (!fields.TryGetValue(name, out var value))
            {
                continue;
            }

            // Numbers keep their raw JSON spelling, so 1.50 stays "1.50" rather than being
            // reformatted. Other kinds, such as booleans, count as missing.
            var text = value.ValueKind switch
            {
                JsonValueKind.String => value.GetString(),
                JsonValueKind.Number => value.GetRawText(),
                _ => null,
            };

            // A whitespace-only value falls through to the next alias instead of being returned.
            if (!string.IsNullOrWhiteSpace(text))
            {
                return text!.Trim();
            }
        }

        return "";
    }

    /// <summary>
    /// A missing Alan gives null, and a number is read directly. Any other value is handed as text
    /// to AreaText.Parse, whose result is returned as is.
    /// </summary>
    private static double? Area(IReadOnlyDictionary<string, JsonElement> fields)
    {
        if (!fields.TryGetValue("Alan", out var value))
        {
            return null;
        }

        return value.ValueKind == JsonValueKind.Number
            ? value.GetDouble()
            : AreaText.Parse(value.GetString());
    }

    /// <summary>
    /// Bir öncekine 2 mm'den yakın noktaları atar; son nokta ilkine çok yakınsa o da atılır.
    /// </summary>
    private static List<Point2D> DropShortSegments(List<Point2D> points)
    {
        var result = new List<Point2D>(points.Count);
        foreach (var point in points)
        {
            // Each point is compared with the last kept point, not with its input neighbour, so a
            // run of tiny steps collapses. Along a line at 0, 1.5 and 3 mm, 1.5 is dropped (1.5
            // from 0) and 3 is kept (3 from 0).
            if (result.Count == 0 || !IsTooClose(result[^1], point))
            {
                result.Add(point);
            }
        }

        // The ring closes back to its first point, so trailing vertices within 2 mm of it are
        // removed too. The loop stops at two points and never empties the list.
        while (result.Count > 2 && IsTooClose(result[^1], result[0]))
        {
            result.RemoveAt(result.Count - 1);
        }

        return result;
    }

    /// <summary>
    /// Uses Euclidean distance strictly below 2 mm; exactly 2 mm counts as far enough.
    /// </summary>
    private static bool IsTooClose(Point2D a, Point2D b)
        => Math.Sqrt(Math.Pow(a.X - b.X, 2) + Math.Pow(a.Y - b.Y, 2)) < MinimumSegmentMm;

    /// <summary>
    /// The shoelace sum wraps the last point back to the first through the modulo. The unit square
    /// (0,0),(1,0),(1,1),(0,1) gives cross terms 0, 1, 1 and 0, so the area is 1; the same points
    /// in clockwise order give -1.
    /// </summary>
    private static double SignedArea(List<Point2D> points)
    {
        double area = 0;
        for (var i = 0; i < points.Count; i++)
        {
            var a = points[i];
            var b = points[(i + 1) % points.Count];
            area += a.X * b.Y - b.X * a.Y;
        }

        return area / 2.0;
    }

    /// <summary>
    /// Computes the area-weighted polygon centroid, where area must be the signed area for this
    /// vertex order. For the unit square both sums come to 3, and 3 / (6 × 1) gives (0.5, 0.5).
    /// </summary>
    private static Point2D Centroid(List<Point2D> points, double area)
    {
        double cx = 0, cy = 0;
        for (var i = 0; i < points.Count; i++)
        {
            var a = points[i];
            var b = points[(i + 1) % points.Count];
            var cross = a.X * b.Y - b.X * a.Y;
            cx += (a.X + b.X) * cross;
            cy += (a.Y + b.Y) * cross;
        }

        return new Point2D(cx / (6.0 * area), cy / (6.0 * area));
    }

    /// <summary>
    /// Tests near-exact equality in degrees and is used only to detect the repeated closing
    /// position.
    /// </summary>
    private static bool IsSamePosition((double Lon, double Lat) a, (double Lon, double Lat) b)
        => Math.Abs(a.Lon - b.Lon) < 1e-12 && Math.Abs(a.Lat - b.Lat) < 1e-12;
}
