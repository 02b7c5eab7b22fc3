using System;
using System.Data.SqlTypes;
using System.IO;
using Microsoft.SqlServer.Server;
using System.Collections.Generic;

public class PercentileCalculator
{
    public SqlDouble GetPercentile(List<SqlDouble> NumericCollection, SqlDouble PercentileNth)
    {
        int rowCount = NumericCollection.Count; //this is the number of rows
        // Sorts descending, so a low fraction selects from the largest values.
        NumericCollection.Sort(SortValues);

        // One-based rank with its fractional part split off. With 5 values and fraction 0.3: n =
        // 2.2, k = 2, d = 0.2.
        SqlDouble n = 1 + PercentileNth * (rowCount - 1);
        int k = (int)Math.Floor(n.Value);
        SqlDouble d = n - k;

        if (rowCount > 0 && rowCount <= 100)
        {
            // With a single value, or a rank at the last position, there is no upper neighbour to
            // interpolate with.
            if (rowCount == 1 || k >= rowCount)
            {
                return NumericCollection[k - 1];
            }
            else
            {
                // Moves the fraction d from element k-1 toward element k; in the example this is
                // [1] + 0.2 * ([2] - [1]).
                return SqlDouble.Add(SqlDouble.Multiply(d, SqlDouble.Subtract(NumericCollection[k], NumericCollection[k - 1])), NumericCollection[k - 1]);
            }
        }
        else
        {
            return 0;
        }
    }

    public int SortValues(SqlDouble a, SqlDouble b)
    {
        int returnVal;

        if ((a < b).IsTrue)
        {
            returnVal = 1;
        }
        else if ((a == b).IsFalse)
        {
            returnVal = -1;
        }
        else
        {
            returnVal = 0;
        }

        return returnVal;
    }
}

[Serializable]
[Microsoft.SqlServer.Server.SqlUserDefinedAggregate(Microsoft.SqlServer.Server.Format.UserDefined, MaxByteSize = 8000)]
public class Percentile : IBinarySerialize
{
    /// <summary>
    /// The fraction is stored per row, and the last non-null one accumulated is used; Merge takes
    /// the other side's only when this side has no rows.
    /// </summary>
    private List<SqlDouble> AccumulatedData;
    private SqlDouble Result;
    private SqlDouble PercentileNth;

    /// <summary>
    /// Called to set local values to initial values, null or empty.
    /// </summary>
    public void Init()
    {
        this.AccumulatedData = new List<SqlDouble>();
        this.PercentileNth = 0.0;
        this.Result = 0;
    }

    /// <summary>
    /// Accumulates value for calc
    /// </summary>
    /// <param name="value"></param>
    public void Accumulate(SqlDouble value, SqlDouble pNth)
    {
        // A row is skipped if either its value or its fraction is null.
        if (value.IsNull || pNth.IsNull) return;
        AccumulatedData.Add(value.Value);
        PercentileNth = pNth;
    }

    /// <summary>
    /// Merges with other.
    /// </summary>
    /// <param name="other"></param>
    public void Merge(Percentile other)
    {
        if (this.AccumulatedData.Count == 0) this.PercentileNth = other.PercentileNth;
        this.AccumulatedData.AddRange(other.AccumulatedData);
    }

    /// <summary>
    /// Sends result of calculation.
    /// </summary>
    /// <returns></returns>
    public SqlDouble Terminate()
    {
        return Result;
    }

    /// <summary>
    /// Reads input
    /// </summary>
    /// <param name="r"></param>
    public void Read(BinaryReader r)
    {
        // Read restores the result first, then the fraction.
        Result = r.ReadDouble();
        PercentileNth = r.ReadDouble();
    }

    /// <summary>
    /// Writes output
    /// </summary>
    /// <param name="w"></param>
    public void Write(BinaryWriter w)
    {
        PercentileCalculator calculator = new PercentileCalculator();
        // The computed result is written, then the fraction, in the order Read expects; Terminate
        // returns the result once it has been read back.
        w.Write((double)calculator.GetPercentile(AccumulatedData, PercentileNth));
        w.Write((double)PercentileNth);
    }

}
