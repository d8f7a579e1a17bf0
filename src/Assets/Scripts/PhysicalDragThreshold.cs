// The drag, in screen pixels, that turns a touch on a gem into a swipe: half a centimetre at a desktop screen's 96 dpi.
public static class PhysicalDragThreshold
{
    const float DRAG_THRESHOLD_CM = 0.5f;
    const float SCREEN_DPI = 96f;

    public static float CalculatedDragThresHold = DRAG_THRESHOLD_CM * SCREEN_DPI / 2.54f;
}
