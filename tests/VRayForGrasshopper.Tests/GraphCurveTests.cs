using Rhino.Geometry;
using VRayForGrasshopper;
using Xunit;

// The Graph component maps x to y along cubic Bezier segments, solving x(t) with CubicEquationSolver.
public class GraphCurveTests
{
    [Fact]
    public void DefaultCurveIsSymmetricAroundItsMiddle()
    {
        var curve = new VRayGraphCurve();
        Assert.Equal(0.0, curve.Solution(0.0), 6);
        Assert.Equal(0.5, curve.Solution(0.5), 6);
        Assert.Equal(1.0, curve.Solution(1.0), 6);
    }

    [Fact]
    public void TripleRootGivesTheSegmentEnd()
    {
        // x(t) - 1 = (t - 1)^3
        var points = new[] { new Point2d(0, 0), new Point2d(1, 0), new Point2d(1, 0), new Point2d(1, 5) };
        Assert.Equal(5.0, VRayGraphCurve.Bezier3(points, 0, 1.0).Y, 6);
    }

    [Fact]
    public void OneRealRootAmongComplexOnes()
    {
        // x(t) - 2 = t^3 + t - 2: one real root t = 1, two complex
        var points = new[] { new Point2d(0, 0), new Point2d(1.0 / 3, 0), new Point2d(2.0 / 3, 0), new Point2d(2, 7) };
        Assert.Equal(7.0, VRayGraphCurve.Bezier3(points, 0, 2.0).Y, 6);
    }
}
