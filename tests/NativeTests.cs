using CardMaker.Common;
using Xunit;

public class NativeTests
{
	[Fact]
	public void SvdSolveGivesTheLeastSquaresSolutionOfAnOverdeterminedSystem()
	{
		// Five samples of three unknowns that no x fits exactly: the least-squares answer is (1, 1, 0.4).
		float[] a = { 1, 0, 1, 0, 1, 1, 1, 1, 1, 2, 1, 1, 1, 2, 1 };
		float[] b = { 1, 2, 2, 4, 3 };
		var x = new float[3];
		Assert.True(SVD.solve(x, a, b));
		Assert.Equal(1f, x[0], 4);
		Assert.Equal(1f, x[1], 4);
		Assert.Equal(0.4f, x[2], 4);
	}
}
