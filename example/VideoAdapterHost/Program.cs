// Example host: plays the Torritix TechHub agent's part, and no more, so that the VideoAdapter collector plug-in can be
// started here. It loads the plug-in, runs its collection for all items or for the instance id given, and prints the items.
using System.Reflection;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;

using Torritix.Client.Framework.Interfaces;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.Attributes;
using Torritix.TechHub.Common.Utilities.BaseClasses;
using Torritix.TechHub.Datatypes;
using Torritix.TechHub.Sdk.Common.Identifiers;

// Single throws unless exactly one type in the plug-in assembly carries DtpPlugin.
var pluginType = Assembly.Load("VideoAdapterCollector").GetTypes().Single(t => t.IsDefined(typeof(DtpPluginAttribute)));
var plugin = pluginType.GetCustomAttribute<DtpPluginAttribute>()!;
Console.WriteLine($"Plug-in {plugin.Id}: {plugin.Name} ({plugin.Description})");

var collector = (BaseCollectorPlugin)Activator.CreateInstance(pluginType, new StandInAgent())!;
// With no argument every item is collected; otherwise the first argument must be a full instance
// id, VideoAdapter_ prefix included.
var itemId = args.Length == 0 ? ItemId.All : new ItemId(args[0]);
var json = new JsonSerializerOptions
{
    WriteIndented = true,
    Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
    Converters = { new JsonStringEnumConverter() },
};
try
{
    // An instance id that matches no adapter throws out of this loop, and the host exits with 1.
    foreach (CollectionDatatypeItem<VideoAdapterInfo> item in collector.Collect(itemId, CancellationToken.None))
    {
        Console.WriteLine($"{item.ItemId} collected at {item.CollectionTime:O}");
        Console.WriteLine(JsonSerializer.Serialize(item.Datatype, json));
    }
}
catch (Exception ex)
{
    Console.Error.WriteLine($"error: {ex.Message}");
    return 1;
}

return 0;
