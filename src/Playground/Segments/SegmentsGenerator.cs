namespace Playground.Segments
{
    /// <summary>
    /// Places the Oblanix generator type under this namespace without adding behaviour.
    /// </summary>
    public class SegmentsGenerator : Oblanix.Playground.Segments.SegmentsGenerator
    {
    }
}
