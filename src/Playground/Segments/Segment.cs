namespace Playground.Segments
{
    /// <summary>
    /// Places the Oblanix segment type under this namespace without adding behaviour.
    /// </summary>
    public class Segment : Oblanix.Playground.Segments.Segment
    {
    }
}
