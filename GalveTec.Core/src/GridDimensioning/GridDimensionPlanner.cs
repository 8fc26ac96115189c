using System;
using System.Collections.Generic;
using System.Linq;
using GalveTec.Contracts.Geometry;
using GalveTec.Core.GridNaming;

namespace GalveTec.Core.GridDimensioning;

/// <summary>
/// Achsparallele Gebäudegrenzen im Grundriss.
/// </summary>
public readonly record struct BuildingBounds2D(double MinX, double MinY, double MaxX, double MaxY);

/// <summary>
/// Ein konkreter Liniensatz: je orientierter Menge und Seite ein Satz aus bis zu drei
/// parallelen Linien (grob, Achsenzug, fein).
/// </summary>
/// <param name="Orientation">Vertikal (nummeriert) oder Horizontal (benannt).</param>
/// <param name="Side">Hohe oder niedrige Koordinatenseite.</param>
/// <param name="GridKeys">Die Schlüssel der Mitglieder, sortiert nach Lage der Mittelachse
/// und danach nach Name.</param>
/// <param name="DetailAxisMm">Lage der Feinlinie, <see langword="null"/> bei
/// <see cref="GridDimensionSettings.IncludeDetail"/> = aus.</param>
/// <param name="ChainLine">Lage der Achsenzuglinie.</param>
/// <param name="TotalLine">Lage der Gesamtlinie; entfällt ohne Gebäudegrenzen bei höchstens
/// zwei Achsen, wenn der Achsenzug bemaßt wird.</param>
/// <param name="IntervalsMm">Abstände zwischen aufeinanderfolgenden sortierten Mittelachsen.</param>
/// <param name="TotalMm">Gesamtstrecke erste bis letzte Mittelachse, mit Gebäudegrenzen
/// deren Ausdehnung.</param>
public sealed record GridDimensionGroup(
	GridOrientation Orientation,
	DimensionSide Side,
	IReadOnlyList<string> GridKeys,
	double? DetailAxisMm,
	Line2D? ChainLine,
	Line2D? TotalLine,
	IReadOnlyList<double> IntervalsMm,
	double TotalMm);

/// <summary>
/// Ergebnis der Bemaßungs-Planung.
/// </summary>
public sealed record GridDimensionPlan(
	IReadOnlyList<GridDimensionGroup> Groups,
	IReadOnlyList<GridOrientation> SkippedGroups,
	GridDimensionError Error)
{
	/// <summary>
	/// Ob bemaßt werden konnte. Ein aktivierter, aber nicht bemaßbarer Satz wird in
	/// <see cref="SkippedGroups"/> ausgewiesen.
	/// </summary>
	public bool IsValid => Error == GridDimensionError.None;

	internal static GridDimensionPlan Failed(GridDimensionError error)
		=> new([], [], error);
}

/// <summary>
/// Reine Bemaßungs-Planung aus den Achslinien von <see cref="GridInput.Line"/> und optionalen
/// Gebäudegrenzen, ohne Revit.
/// </summary>
public static class GridDimensionPlanner
{
	/// <summary>
	/// Plant Linien. Sätze mit weniger als zwei Achsen werden ohne Gebäudegrenzen übersprungen
	/// und auf <see cref="GridDimensionPlan.SkippedGroups"/> ausgewiesen; entsteht kein Satz,
	/// wird <see cref="GridDimensionError.NoGrids"/> gemeldet.
	/// </summary>
	public static GridDimensionPlan Plan(
		IReadOnlyList<GridInput> grids,
		GridDimensionSettings settings,
		BuildingBounds2D? buildingBounds = null)
	{
		// OffsetMm must be strictly positive so the first row lies off the outline. RowSpacingMm 0
		// is accepted and puts all rows on one line.
		if (!double.IsFinite(settings.OffsetMm) || !double.IsFinite(settings.RowSpacingMm)
			|| settings.OffsetMm <= 0
			|| settings.RowSpacingMm < 0)
		{
			return GridDimensionPlan.Failed(GridDimensionError.InvalidOffset);
		}

		var orientations = settings.Group switch
		{
			DimensionGroupFilter.Vertical => new[] { GridOrientation.Vertical },
			DimensionGroupFilter.Horizontal => new[] { GridOrientation.Horizontal },
			_ => new[] { GridOrientation.Vertical, GridOrientation.Horizontal },
		};
		var sides = settings.Side switch
		{
			DimensionSide.BothSides => new[] { DimensionSide.LowSide, DimensionSide.HighSide },
			_ => new[] { settings.Side },
		};

		var groups = new List<GridDimensionGroup>();
		var skipped = new List<GridOrientation>();
		foreach (var orientation in orientations)
		{
			var members = grids.Where(g => GridNamingPlanner.Classify(g.Line) == orientation).ToList();
			// Ein Satz braucht mindestens zwei Mittelachsen für Intervalle; mit
			// Gebäudegrenzen entsteht der Satz immer.
			if (members.Count < 2 && buildingBounds is null)
			{
				skipped.Add(orientation);
				continue;
			}

			// BothSides gives two groups per orientation, low side first.
			foreach (var side in sides)
			{
				groups.Add(BuildGroup(orientation, side, members, settings, buildingBounds));
			}
		}

		// Skipped orientations are reported only alongside at least one built group. Otherwise the
		// result is a bare failure with empty lists.
		return groups.Count == 0
			? GridDimensionPlan.Failed(GridDimensionError.NoGrids)
			: new GridDimensionPlan(groups, skipped, GridDimensionError.None);
	}

	private static GridDimensionGroup BuildGroup(
		GridOrientation orientation,
		DimensionSide side,
		List<GridInput> members,
		GridDimensionSettings settings,
		BuildingBounds2D? buildingBounds)
	{
		Func<GridInput, double> lateral = orientation == GridOrientation.Vertical
			? g => g.Line.Midpoint.X
			: g => g.Line.Midpoint.Y;
		// Sorting by ordinal name as well makes the order deterministic when midpoints coincide.
		// Such axes give a zero interval.
		var ordered = members.OrderBy(lateral).ThenBy(g => g.CurrentName, StringComparer.Ordinal).ToList();
		var lateralPositions = ordered.Select(lateral).ToList();
		var intervals = new List<double>();
		for (var i = 1; i < lateralPositions.Count; i++)
		{
			intervals.Add(lateralPositions[i] - lateralPositions[i - 1]);
		}

		// With bounds, first and last come from the bounds, so lateralPositions is never indexed
		// here. That allows a group with zero or one member.
		var first = buildingBounds is { } b
			? (orientation == GridOrientation.Vertical ? b.MinX : b.MinY)
			: lateralPositions[0];
		var last = buildingBounds is { } b2
			? (orientation == GridOrientation.Vertical ? b2.MaxX : b2.MaxY)
			: lateralPositions[^1];
		var total = last - first;

		// Extremale Gebäude-Koordinate quer zur Bemaßungsrichtung; ohne Gebäudegrenzen
		// werden die Endpunkte der Achsen als Näherung benutzt.
		var axisLineEnds = ordered
			.SelectMany(g => new[] { g.Line.Start, g.Line.End })
			.Select(p => orientation == GridOrientation.Vertical ? p.Y : p.X)
			.ToList();
		// With bounds, the Min/Max over axis ends is not evaluated, so an empty member list cannot
		// throw here.
		var extreme = buildingBounds is { } b3
			? (orientation == GridOrientation.Vertical
				? (side == DimensionSide.LowSide ? b3.MinY : b3.MaxY)
				: (side == DimensionSide.LowSide ? b3.MinX : b3.MaxX))
			: (side == DimensionSide.LowSide ? axisLineEnds.Min() : axisLineEnds.Max());
		var direction = side == DimensionSide.LowSide ? -1.0 : 1.0;

		int slot = 0;
		// Slots are handed out in a fixed order: detail nearest the building, then chain, then
		// total. A slot advances only for an included line, so disabled lines leave no empty row.
		double? detail = settings.IncludeDetail ? Offset(slot++) : null;
		// A chain needs two axes. With bounds and fewer members, it stays null and
		// lateralPositions is never indexed.
		double? chain = settings.IncludeGridChain && members.Count >= 2 ? Offset(slot++) : null;
		// Without building bounds and with exactly two axes, the total line would repeat the chain
		// line between the same two axes, so it is left out when the chain is drawn. With bounds
		// it always spans the building extent.
		double? overall = settings.IncludeTotal && (buildingBounds is not null || members.Count > 2 || !settings.IncludeGridChain) ? Offset(slot++) : null;

		Line2D? chainLine = chain is { } ch ? MakeLine(orientation, lateralPositions[0], lateralPositions[^1], ch) : null;
		Line2D? totalLine = overall is { } ov ? MakeLine(orientation, first, last, ov) : null;

		return new GridDimensionGroup(
			orientation, side,
			ordered.Select(g => g.Key).ToList(),
			detail, chainLine, totalLine,
			intervals, total);

		// Rows step outward from the extreme edge. For example, with extreme 1000, LowSide,
		// OffsetMm 500 and RowSpacingMm 300, slot 0 lies at 500 and slot 1 at 200.
		double Offset(int i) => extreme + direction * (settings.OffsetMm + i * settings.RowSpacingMm);
	}

	/// <summary>
	/// Vertical grids are measured along X, so their line runs horizontally at y = offset.
	/// Horizontal grids are the mirror case.
	/// </summary>
	private static Line2D MakeLine(GridOrientation orientation, double from, double to, double offset)
		=> orientation == GridOrientation.Vertical
			? new Line2D(new Point2D(from, offset), new Point2D(to, offset))
			: new Line2D(new Point2D(offset, from), new Point2D(offset, to));
}
