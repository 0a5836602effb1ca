namespace valdetix.TouchManager
{
    /// <summary>
    /// Told by DoubleTouchZoom when a two-finger pinch starts, moves and ends.
    /// </summary>
    public interface ZoomingListener
    {
        void ZoomingActivated();
        void ZoomingProgressStarted();
        void ZoomingInProgress();
        void ZoomingFinished();
    }
}
