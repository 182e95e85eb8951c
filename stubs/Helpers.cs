// Stand-in for the Torritix TechHub SDK's WMI and device helpers. Windows is not here: both read the machine
// that they stand for from the JSON file named by the environment variable STANDIN_MACHINE (see machine.json).
using System.Management;
using System.Text.Json;

namespace Torritix.TechHub.Sdk.Common.Utilities.Helpers;

/// <summary> Queries every instance of one WMI class. </summary>
public sealed class SmarterWmiHelper(string wmiClass)
{
    /// <summary> Every instance of the class, or null when the query cannot be made. </summary>
    public ManagementObjects? Get()
    {
        if (StandInMachine.Load()?.Wmi?.GetValueOrDefault(wmiClass) is not { } instances)
        {
            return null;
        }

        return new(instances.Select(i => new ManagementObject(i.ToDictionary(p => p.Key, p => ToValue(p.Value)))));
    }

    private static object? ToValue(JsonElement value) => value.ValueKind switch
    {
        JsonValueKind.String => value.GetString(),
        JsonValueKind.Number => value.GetDecimal(),
        JsonValueKind.True or JsonValueKind.False => value.GetBoolean(),
        _ => null,
    };
}

/// <summary> The instances that a WMI query gave; disposing it disposes each. </summary>
public sealed class ManagementObjects(IEnumerable<ManagementObject> objects) : List<ManagementObject>(objects), IDisposable
{
    public void Dispose() => ForEach(o => o.Dispose());
}

/// <summary> Lists the devices of a setup class. </summary>
public static class DeviceEnumeration
{
    public sealed record DeviceInformation(string Name, string Description, string Manufacturer, string Location);

    /// <summary> Adds the devices of the setup class to output. </summary>
    public static void GetAllDevInfoForClassGuid(string classGuid, List<DeviceInformation> output)
        => output.AddRange(StandInMachine.Load()?.Devices?.GetValueOrDefault(classGuid) ?? []);
}

/// <summary> The machine that the helpers read, from the file named by STANDIN_MACHINE; null without one. </summary>
internal sealed record StandInMachine(
    Dictionary<string, List<Dictionary<string, JsonElement>>>? Wmi,
    Dictionary<string, List<DeviceEnumeration.DeviceInformation>>? Devices)
{
    internal static StandInMachine? Load()
    {
        var path = Environment.GetEnvironmentVariable("STANDIN_MACHINE");
        return File.Exists(path) ? JsonSerializer.Deserialize<StandInMachine>(File.ReadAllText(path), JsonSerializerOptions.Web) : null;
    }
}
