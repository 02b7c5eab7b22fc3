using System;
using System.Data.SqlTypes;
using System.IO;
using Microsoft.SqlServer.Server;
using System.Collections.Generic;

/// <summary>
/// Only the computed median is serialized, not the value list, so the result survives a Write and
/// Read round trip.
/// </summary>
[Serializable]
[Microsoft.SqlServer.Server.SqlUserDefinedAggregate(Microsoft.SqlServer.Server.Format.UserDefined, MaxByteSize = 8000)]
public class Median : IBinarySerialize
{
    private List<SqlDouble> AccumulatedData;
    private SqlDouble Result;

    public void Init()
    {
        this.AccumulatedData = new List<SqlDouble>();
        this.Result = 0;
    }

    /// <summary>
    /// Accumulates value for calc
    /// </summary>
    /// <param name="value"></param>
    public void Accumulate(SqlDouble value)
    {
        // Nulls are skipped, so they count neither toward the median nor toward the limit of one
        // hundred values.
        if (value.IsNull) return;
        AccumulatedData.Add(value.Value);
    }

    /// <summary>
    /// Merges with other.
    /// </summary>
    /// <param name="other"></param>
    public void Merge(Median other)
    {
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
        Result = r.ReadDouble();
    }

    /// <summary>
    /// Writes output
    /// </summary>
    /// <param name="w"></param>
    public void Write(BinaryWriter w)
    {
        // The median is worked out here, at serialization time; Terminate only returns what Read
        // restored.
        w.Write((double)GetMedian(AccumulatedData));
    }


    public SqlDouble GetMedian(List<SqlDouble> NumericCollection)
    {
        int count = NumericCollection.Count;
        // Sorts in descending order; the median is the same either way.
        NumericCollection.Sort(SortValues);

        // Groups above one hundred values, or with none, return zero instead of a median.
        if (count > 0 && count <= 100)
        {
            if (count % 2 == 0)
            {
                // For an even count the two middle values are averaged, e.g. {9,7,4,1} gives
                // (7+4)/2 = 5.5.
                SqlDouble left = NumericCollection[(count / 2) - 1];
                SqlDouble right = NumericCollection[(count / 2)];
                return (left + right) / 2;
            }
            else
            {
                return NumericCollection[count / 2];
            }
        }
        else
        {
            return 0;
        }
    }

    /// <summary>
    /// Comparer that orders larger values first by reversing the usual sign.
    /// </summary>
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
