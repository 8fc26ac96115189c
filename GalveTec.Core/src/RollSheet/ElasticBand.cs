namespace GalveTec.Core.RollSheet;

/// <summary>
/// An elastic band of a title block's stretchable body (schema 2): a
/// horizontal strip on the drawing axis (x = 0, extended upward) that grows
/// (positive) or shrinks (negative) with the level count instead of shifting
/// the stamp. Bands are DISJOINT and stacked in body order, so the stretched
/// coordinate is a simple prefix sum — entities above every band stay put,
/// those inside a band move partially, those below move fully.
/// </summary>
public sealed record ElasticBand(double From, double To)
{
    /// <summary>Design-height of the band.</summary>
    public double Length => To - From;
}
