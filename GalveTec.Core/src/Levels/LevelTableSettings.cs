/*
 * Carries a level table plus two options, both on unless a caller clears them.
 */
namespace GalveTec.Core.Levels
{
    public sealed class LevelTableSettings
    {
        public bool ReleaseConstraints { get; set; } = true;
        public bool CreatePlanViews { get; set; } = true;
        public LevelTable Table { get; set; } = new();
    }
}
