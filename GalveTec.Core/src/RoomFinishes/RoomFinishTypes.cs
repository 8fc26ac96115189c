namespace GalveTec.Core.RoomFinishes;

/// <summary>The hatch drawn on a finish: none, a solid fill, or one of the five built-in hatches.</summary>
public enum FinishHatch
{
    None,
    Solid,
    Lines,
    CrossLines,
    Grid,
    Dots,
    Woven,
}

public enum FinishField
{
    Floor,
    Wall,
    Ceiling,
}

/// <summary>Where a room's finishes come from: nothing matched, a rule, or a manual override.</summary>
public enum FinishSource
{
    None,
    Rule,
    Override,
}

/// <summary>Whether finishes are hatched in plan.</summary>
public enum FinishHatchMode
{
    Off,
    Filled,
}

/// <summary>Which room parameter takes the floor value.</summary>
public enum FloorFinishTarget
{
    FloorFinish,
    BaseFinish,
}
