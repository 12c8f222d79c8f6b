/*
 * A display as MonitorService reads it, and where the panel goes on one. Rectangles are in
 * physical pixels; FromOffsetDip is the panel's extent in DIPs, negative from the left or top edge
 * and positive from the right or bottom, so the panel slides from it to 0.
 */
namespace SolneRo.Models;

public class MonitorInfo
{
    public string DeviceName { get; init; } = "";
    public bool IsPrimary { get; init; }
    public int WorkX { get; init; }
    public int WorkY { get; init; }
    public int WorkWidth { get; init; }
    public int WorkHeight { get; init; }
    public double Dpi { get; init; } = 96;

    /// <summary>The text the settings page lists, e.g. "\\.\DISPLAY1 (주 모니터) 1920×1040".</summary>
    public string DisplayName => $"{DeviceName}{(IsPrimary ? " (주 모니터)" : "")} {WorkWidth}×{WorkHeight}";
}

public class PanelPlacement
{
    public int WaX { get; init; }
    public int WaY { get; init; }
    public int WaW { get; init; }
    public int WaH { get; init; }
    public int PhysX { get; init; }
    public int PhysY { get; init; }
    public int PhysWidth { get; init; }
    public int PhysHeight { get; init; }
    /// <summary>True for the left and right edges, where the panel slides along X.</summary>
    public bool Horizontal { get; init; }
    public double FromOffsetDip { get; init; }
    public SlideEdge Edge { get; init; }
}
