/*
 * Checks MonitorService.Compute, which turns saved settings and a monitor list into the panel's
 * work area, physical rectangle, slide direction and starting offset in DIPs.
 */
using SolneRo.Models;
using SolneRo.Services;

namespace SolneRo.Tests;

public class MonitorServiceTests
{
    /// <summary>
    /// Two side-by-side monitors: a 96 DPI primary and a 144 DPI one to its right, so the
    /// pixel-to-DIP conversion differs between them.
    /// </summary>
    private static readonly MonitorInfo[] Monitors =
    {
        new() { DeviceName = "DISPLAY1", IsPrimary = true, WorkX = 0, WorkY = 0, WorkWidth = 1920, WorkHeight = 1040, Dpi = 96 },
        new() { DeviceName = "DISPLAY2", WorkX = 1920, WorkY = 0, WorkWidth = 2560, WorkHeight = 1400, Dpi = 144 }
    };

    [Fact]
    public void The_panel_takes_its_ratio_of_the_saved_monitor_against_the_right_edge()
    {
        var p = MonitorService.Compute(new AppSettings { MonitorDeviceName = "DISPLAY2", Edge = SlideEdge.Right, PanelRatio = 0.25 }, Monitors);

        Assert.Equal((1920, 0, 2560, 1400), (p.WaX, p.WaY, p.WaW, p.WaH));
        // Width is 0.25 × 2560 = 640, placed against the right edge at 1920 + 2560 − 640 = 3840.
        Assert.Equal((4480 - 640, 0, 640, 1400), (p.PhysX, p.PhysY, p.PhysWidth, p.PhysHeight));
        Assert.True(p.Horizontal);
        // The slide offset is 640 physical pixels converted to DIPs at 144 DPI: 640 × 96 / 144 ≈
        // 426.7.
        Assert.Equal(640 * 96 / 144.0, p.FromOffsetDip);
    }

    [Fact]
    public void A_top_panel_on_an_unknown_monitor_falls_back_to_the_primary_and_slides_from_above()
    {
        var p = MonitorService.Compute(new AppSettings { MonitorDeviceName = "GONE", Edge = SlideEdge.Top, PanelRatio = 0.5 }, Monitors);

        Assert.Equal((0, 0, 1920, 520), (p.PhysX, p.PhysY, p.PhysWidth, p.PhysHeight));
        Assert.False(p.Horizontal);
        Assert.Equal(-520, p.FromOffsetDip);
    }

    [Fact]
    public void A_bottom_panel_keeps_to_the_bottom_and_its_ratio_is_clamped()
    {
        var p = MonitorService.Compute(new AppSettings { Edge = SlideEdge.Bottom, PanelRatio = 0.01 }, Monitors);

        // A ratio of 0.01 would give about 10 pixels; the expected 104 is 1040 × 0.1, so the ratio
        // must be raised to 0.1.
        Assert.Equal((0, 1040 - 104, 1920, 104), (p.PhysX, p.PhysY, p.PhysWidth, p.PhysHeight));
        Assert.Equal(104, p.FromOffsetDip);
    }
}
