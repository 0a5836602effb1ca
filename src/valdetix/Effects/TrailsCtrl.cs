namespace valdetix.Effects
{
    /// <summary>
    /// Holder of a character's trail effects.
    /// </summary>
    public class TrailsCtrl : MonoBehaviourExtend
    {
    }
}
