/// <summary>
/// Touch tolerances of the UI, in pixels. PatchWorker sets them from the screen's density.
/// </summary>
public class PatchUI
{
    /// <summary>
    /// #네이티브 경계 허용 오차
    /// </summary>
    public static int BoundTolerance;

    /// <summary>
    /// #네이티브 끌기 허용 오차
    /// </summary>
    public static int DragTolerance;
}
