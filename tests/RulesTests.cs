/*
 * Checks pure helpers with no scene: each easing curve pair and ColorFromHSV. The assembly
 * attribute runs every test class one at a time, since the scene tests share the static engine,
 * the redirected console and port 6062.
 */
using System;
using UnityEngine;
using Xunit;
using static Essentials.Easing;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class RulesTests
{
    /// <summary>
    /// Each row holds a curve family's In, Out and InOut.
    /// </summary>
    private static readonly (Func<float, float> In, Func<float, float> Out, Func<float, float> InOut)[] curves =
    {
        (InQuad, OutQuad, InOutQuad), (InCubic, OutCubic, InOutCubic), (InQuart, OutQuart, InOutQuart),
        (InQuint, OutQuint, InOutQuint), (InSine, OutSine, InOutSine), (InExpo, OutExpo, InOutExpo),
        (InCirc, OutCirc, InOutCirc), (InElastic, OutElastic, InOutElastic), (InBack, OutBack, InOutBack),
        (InBounce, OutBounce, InOutBounce),
    };

    [Fact]
    public void Each_out_curve_mirrors_its_in_curve_and_each_in_out_meets_half_at_half()
    {
        foreach (var (inCurve, outCurve, inOut) in curves)
        {
            foreach (float t in new[] { 0f, 0.2f, 0.5f, 0.7f, 1f })
                Assert.Equal(1 - inCurve(1 - t), outCurve(t), 4);
            Assert.Equal(0.5f, inOut(0.5f), 4);
        }
    }

    [Fact]
    public void The_fadeout_curves_run_from_0_to_1()
    {
        Assert.Equal(0f, OutQuart(0));
        Assert.Equal(1f, OutQuart(1));
        Assert.Equal(0f, InQuart(0));
        Assert.Equal(1f, InQuart(1));
    }

    /// <summary>
    /// At full saturation and value, each 60-degree sector has one channel at 1, one at 0 and one
    /// at 0.5 halfway through; hue 360 gives pure red, like hue 0.
    /// </summary>
    [Theory]
    [InlineData(30, 1, 0.5f, 0)]
    [InlineData(90, 0.5f, 1, 0)]
    [InlineData(150, 0, 1, 0.5f)]
    [InlineData(210, 0, 0.5f, 1)]
    [InlineData(270, 0.5f, 0, 1)]
    [InlineData(330, 1, 0, 0.5f)]
    [InlineData(360, 1, 0, 0)]
    public void ColorFromHSV_gives_each_sector_its_channels(float hue, float r, float g, float b)
    {
        Color color = Essentials.ColorFromHSV(hue, 1, 1);
        Assert.Equal((r, g, b, 1f), (color.r, color.g, color.b, color.a));
    }

    [Fact]
    public void ColorFromHSV_without_saturation_is_grey()
    {
        // With saturation 0, every channel takes the value 0.4 whatever the hue, and the fourth
        // argument becomes the alpha.
        Color color = Essentials.ColorFromHSV(200, 0, 0.4f, 0.5f);
        Assert.Equal((0.4f, 0.4f, 0.4f, 0.5f), (color.r, color.g, color.b, color.a));
    }
}
