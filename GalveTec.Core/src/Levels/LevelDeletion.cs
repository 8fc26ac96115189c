namespace GalveTec.Core.Levels
{
    // A level the plan deletes, with its name, elevation and element count.
    public sealed record LevelDeletion(string Key, string Name, double ElevationMm, int ElementCount);
}
