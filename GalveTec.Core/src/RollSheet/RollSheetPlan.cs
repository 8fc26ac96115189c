using System.Collections.Generic;
using System.Linq;

namespace GalveTec.Core.RollSheet
{
    /// <summary>
    /// The laid-out result: one or more physical rolls plus the options a dialog
    /// can offer. Pure data, no behavior tied to AutoCAD.
    /// </summary>
    public sealed record RollSheetPlan(
        int RollWidthMm,
        IReadOnlyList<Roll> Rolls,
        IReadOnlyList<string> OversizedKeys,
        IReadOnlyList<RollWidthOption> WidthOptions,
        RollSheetError Error)
    {
        /// <summary>
        /// Only a plan built by Failed carries an error; such a plan has no rolls, no options and a
        /// roll width of 0.
        /// </summary>
        public bool IsValid => Error == RollSheetError.None;

        /// <summary>
        /// Sums each roll's own length, so the gaps between rolls are not counted; a plan with no
        /// rolls gives 0.
        /// </summary>
        public double TotalLength => Rolls.Sum(r => r.Length);

        internal static RollSheetPlan Failed(RollSheetError error) => new(
            0,
            System.Array.Empty<Roll>(),
            System.Array.Empty<string>(),
            System.Array.Empty<RollWidthOption>(),
            error);
    }
}
