using Services;

namespace Tests;

/// <summary>The loopback service stand-in, started once in this process on the test data.</summary>
public static class StandIn
{
    private static readonly Lazy<ServiceStandIn> Started = new(() =>
    {
        var standIn = new ServiceStandIn(Path.Combine(AppContext.BaseDirectory, "data", "services.json"));
        standIn.UseInProcess();
        return standIn;
    });

    public static void Start() => _ = Started.Value;
}
