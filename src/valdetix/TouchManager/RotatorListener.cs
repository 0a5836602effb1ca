namespace valdetix.TouchManager
{
    /// <summary>
    /// Told by DoubleTouchRotator when a two-finger rotation starts, moves and ends.
    /// </summary>
    public interface RotatorListener
    {
        void RotatorActivated();
        void RotatorProgressStarted();
        void RotationInProgress();
        void RotationFinished();
    }
}
