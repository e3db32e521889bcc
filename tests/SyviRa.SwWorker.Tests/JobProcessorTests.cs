/*
 * Checks that MergeJobValues combines a job's input and calculated variables, with a calculated
 * value replacing an input of the same key. It also checks that JSON values become plain .NET
 * values, null included.
 */
using System.Text.Json;
using SyviRa.SwWorker.Models;
using SyviRa.SwWorker.Services;

namespace SyviRa.SwWorker.Tests;

public class JobProcessorTests
{
    [Fact]
    public void MergeJobValues_LetsCalculatedValuesWinAndUnwrapsJson()
    {
        var job = JsonSerializer.Deserialize<GenerationJob>(
            """{"inputVariables":{"a":1,"b":"x","n":null},"calculatedVariables":{"a":2.5,"c":true,"d":7}}""",
            new JsonSerializerOptions(JsonSerializerDefaults.Web))!;

        var values = JobProcessor.MergeJobValues(job);

        Assert.Equal(2.5, values["a"]);
        Assert.Equal("x", values["b"]);
        Assert.Null(values["n"]);
        Assert.Equal(true, values["c"]);
        // Convert.ToInt64 accepts whatever integral type the 7 comes back as.
        Assert.Equal(7, Convert.ToInt64(values["d"]));
    }
}
