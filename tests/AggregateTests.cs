/*
 * Checks the median and percentile aggregates through Host.Run's split, merge and serialize round
 * trip, and calls the calculators directly for edge cases. NULL rows are skipped, and an all-NULL
 * group yields 0.
 */
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq;
using Xunit;

public class AggregateTests
{
    private static List<SqlDouble> Values(params double[] values)
    {
        return values.Select(v => (SqlDouble)v).ToList();
    }

    [Fact]
    public void MedianJobSkipsNullAndAveragesTheMiddlePair()
    {
        // With NULL dropped, 9,7,4,1 sorts to 1,4,7,9, and the middle pair 4 and 7 averages to
        // 5.5.
        Assert.Equal(5.5, Host.Run(new[] { "median", "9", "7", "NULL", "4", "1" }).Value);
        Assert.Equal(0.0, Host.Run(new[] { "median", "NULL", "NULL" }).Value);
    }

    [Fact]
    public void PercentileJobInterpolatesOverTheDescendingSort()
    {
        // Sorted descending as 5,4,3,2,1, rank 0.3×4=1.2 lies between 4 and 3, giving 3.8; 10 is
        // the decimal precision.
        Assert.Equal(3.8, Host.Run(new[] { "percentile", "0.3", "1", "2", "3", "4", "5" }).Value, 10);
        Assert.Equal(2.4, Host.Run(new[] { "percentile", "0.3", "NULL", "1", "NULL", "3" }).Value, 10);
        Assert.Equal(0.0, Host.Run(new[] { "percentile", "0.3", "NULL" }).Value);
    }

    [Fact]
    public void MedianOfAnOddCountIsTheMiddleValue()
    {
        Assert.Equal(5.0, Host.Run(new[] { "median", "9", "7", "4", "1", "5" }).Value);
    }

    [Fact]
    public void OverOneHundredValuesGiveZero()
    {
        double[] many = Enumerable.Range(1, 101).Select(i => (double)i).ToArray();
        Assert.Equal(0.0, new Median().GetMedian(Values(many)).Value);
        Assert.Equal(0.0, new PercentileCalculator().GetPercentile(Values(many), 0.5).Value);
    }

    [Fact]
    public void PercentileWithoutAnUpperNeighbourTakesTheValueAtItsRank()
    {
        PercentileCalculator calculator = new PercentileCalculator();
        Assert.Equal(7.0, calculator.GetPercentile(Values(7), 0.3).Value);
        // Fraction 1 gives rank 3 in the descending order 5,3,2,1, so the last value, 1.
        Assert.Equal(1.0, calculator.GetPercentile(Values(3, 1, 5, 2), 1).Value);
    }
}
