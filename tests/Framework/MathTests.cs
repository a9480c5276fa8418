/*
 * Checks the static helpers of MelbeFen.Math: the MinMax ramps and random picks, quadrant
 * classification including the axes and the origin, angle and length conversions in degrees, the
 * dot product, and the crossing point of two lines.
 */
using UnityEngine;
using Xunit;
using static MelbeFen.Math;

public class MathTests
{
    [Fact]
    public void MinMaxFloatRampsFromMinToMaxAndPicksInsideTheRange()
    {
        // getValue(t) gives 2 + (6 - 2) * t, so 0.5 gives 4; a t above 1 is held at the max, so 3
        // gives 6, and the no-argument form draws a value inside [2, 6].
        var ramp = new MinMaxFloat(2, 6);
        Assert.Equal(2, ramp.getValue(0));
        Assert.Equal(4, ramp.getValue(0.5f));
        Assert.Equal(6, ramp.getValue(1));
        Assert.Equal(6, ramp.getValue(3));
        for (int i = 0; i < 100; i++)
        {
            var v = ramp.getValue();
            Assert.InRange(v, 2, 6);
        }
    }

    [Fact]
    public void MinMaxVector3KeepScaleStaysOnTheLineFromMinToMax()
    {
        // Min (1, 2) and max (3, 6) both lie on y = 2x, so any point picked on the segment between
        // them keeps y twice x.
        var range = new MinMaxVector3(new Vector3(1, 2, 0), new Vector3(3, 6, 0));
        for (int i = 0; i < 20; i++)
        {
            var v = range.getValueKeepScale();
            Assert.Equal(v.x * 2, v.y, 3);
        }
    }

    [Fact]
    public void QuadrantsAndAxes()
    {
        Assert.Equal(Quadrant.I, CheckQuadrant(new Vector2(1, 1)));
        Assert.Equal(Quadrant.III, CheckQuadrant(new Vector2(-1, -1)));
        Assert.Equal(Quadrant.IorIV, CheckQuadrant(new Vector2(1, 0)));
        Assert.Equal(Quadrant.IorII, CheckQuadrant(new Vector2(0, 2)));
        Assert.Equal(Quadrant.Origin, CheckQuadrant(Vector2.zero));
    }

    [Fact]
    public void DirectionsAndLengthsGoBothWays()
    {
        // From (1, 1) to (1, 5) points straight along +y, which is 90 degrees; a length of 4 at 90
        // splits into x 0 and y 4.
        var dir = point_direction(new Vector2(1, 1), new Vector2(1, 5));
        Assert.Equal(90, dir, 3);
        Assert.Equal(0, lengthdir_x(4, dir), 3);
        Assert.Equal(4, lengthdir_y(4, dir), 3);
        Assert.Equal(0, dotProduct(new Vector2(1, 0), new Vector2(0, 3)));
    }

    [Fact]
    public void CrossPointOfTwoLinesAndNoneForParallels()
    {
        var cross = Vector3.zero;
        // The segment on x = 0 from y -1 to 1, crossed by a horizontal line at y 0.5, meets it at
        // (0, 0.5).
        Assert.True(getCrossPoint(ref cross, new Vector3(0, -1, 0), new Vector3(0, 1, 0), new Vector3(-2, 0.5f, 0), new Vector3(2, 0.5f, 0)));
        Assert.Equal(new Vector3(0, 0.5f, 0), cross);

        var kept = new Vector3(7, 7, 0);
        // Two parallel lines give false, and the ref argument keeps its earlier value.
        Assert.False(getCrossPoint(ref kept, Vector3.zero, new Vector3(1, 0, 0), new Vector3(0, 1, 0), new Vector3(1, 1, 0)));
        Assert.Equal(new Vector3(7, 7, 0), kept);
    }
}
