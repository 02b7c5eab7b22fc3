// A stand-in for SQL Server, which loads these aggregates and does not run here: it makes, for one
// group, the calls that SQL Server makes in a parallel plan, and no more.
using System;
using System.Data.SqlTypes;
using System.Globalization;
using System.IO;

public static class Host
{
    public static int Main(string[] args)
    {
        if (args.Length == 0 || (args[0] != "median" && args[0] != "percentile"))
        {
            Console.WriteLine("usage: example median VALUE... | example percentile FRACTION VALUE... (NULL is a SQL NULL)");
            return 1;
        }
        Console.WriteLine(Run(args).Value.ToString(CultureInfo.InvariantCulture));
        return 0;
    }

    /// <summary>
    /// Runs "median VALUE..." or "percentile FRACTION VALUE...": Init on two instances, Accumulate
    /// with the rows in turn, Merge the second into the first, Write it, Read into a new instance
    /// and return its Terminate.
    /// </summary>
    public static SqlDouble Run(string[] args)
    {
        bool median = args[0] == "median";
        int first = median ? 1 : 2;
        SqlDouble fraction = median ? SqlDouble.Null : Row(args[1]);
        dynamic[] parts = { NewAggregate(median), NewAggregate(median) };
        parts[0].Init();
        parts[1].Init();
        for (int i = first; i < args.Length; i++)
        {
            dynamic part = parts[(i - first) % 2];
            if (median) part.Accumulate(Row(args[i]));
            else part.Accumulate(Row(args[i]), fraction);
        }
        parts[0].Merge(parts[1]);

        MemoryStream stream = new MemoryStream();
        parts[0].Write(new BinaryWriter(stream));
        stream.Position = 0;
        dynamic result = NewAggregate(median);
        result.Read(new BinaryReader(stream));
        return result.Terminate();
    }

    private static object NewAggregate(bool median)
    {
        return median ? (object)new Median() : new Percentile();
    }

    private static SqlDouble Row(string value)
    {
        return value == "NULL" ? SqlDouble.Null : double.Parse(value, CultureInfo.InvariantCulture);
    }
}
