using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Torritix.Client.Framework.Interfaces;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.Attributes;
using Torritix.TechHub.Common.Utilities;
using Torritix.TechHub.Common.Utilities.BaseClasses;
using Torritix.TechHub.Datatypes;
using Torritix.TechHub.Sdk.Common;
using Torritix.TechHub.Sdk.Common.Identifiers;

using Microsoft.Win32;

using CollectorResponse = System.Collections.Generic.List<Torritix.TechHub.Common.CollectionDatatypeItem<Torritix.TechHub.Datatypes.VideoAdapterInfo>>;

namespace Torritix.TechHub.Plugins;

/// <summary> Represents a video adapter collector plugin. </summary>
[DtpPlugin(Id, Name, Description)]
public class VideoAdapterCollector : BaseCollectorPlugin
{
    private const string Id = "{bd3bb2c3-bb64-410b-9db2-ab26b9ef103f}";
    private const string Name = "VideoAdapter Collector Plugin";
    private const string LogId = "VidColl";
    private const string Description = "Collect video adapter data";
    private readonly IVideoAdapterInfoRetriever _retriever;

    internal const string ErrorMessage = "Failure during the collection of video adapter information.";

    /// <summary> Instantiate the VideoAdapter Collector. </summary>
    /// <param name="agent"> The Framework Agent. </param>
    public VideoAdapterCollector(IAgent agent)
        : base(LogId)
    {
        // The retriever writes to the base class's log, created from LogId.
        _retriever = new VideoAdapterInfoRetriever(_log);
    }

    /// <summary>
    /// Must return a collection of items where every item is of type DatatypeItem
    /// </summary>
    /// <returns>Return collection of items that returned by DatatypeItem or derive from it.</returns>
    /// <exception cref="ArgumentOutOfRangeException">Will be thrown if itemId not found.</exception>
    [CollectionMethod]
    private CollectorResponse CollectData(ItemId itemId, CancellationToken cancellationToken)
    {
        // A failed WMI query throws out of here rather than giving an empty response.
        List<VideoAdapterInfoEx> result = _retriever.GetAllVideoAdapterInfo();

        // A null list gives an empty response even for a single instance id, where an empty list
        // throws below.
        if (result == null)
        {
            return [];
        }

        if (itemId.IsAll)
        {
            return result.Select(p=> new CollectionDatatypeItem<VideoAdapterInfo>(p.Info, new(p.InstanceId), p.CollectionTime)).ToList();
        }

        // The whole instance id, prefix included, is compared ignoring case, and every adapter
        // sharing it is returned.
        var matches = result.Where(p => string.Equals(p.InstanceId, itemId.ToString(), StringComparison.OrdinalIgnoreCase)).Select(p=> new CollectionDatatypeItem<VideoAdapterInfo>(p.Info, new(p.InstanceId), p.CollectionTime)).ToList();

        if (!matches.Any())
        {
            throw new ArgumentOutOfRangeException(nameof(itemId), $"This itemId {itemId} does not exist");
        }

        return matches;
    }

}

/// <summary>
/// Pairs one adapter's data with the id and time it is reported under; InstanceId is
/// "VideoAdapter_" plus the device instance id.
/// </summary>
public class VideoAdapterInfoEx
{
    public string InstanceId { get; set; }

    public DateTimeOffset CollectionTime { get; set; }

    public VideoAdapterInfo Info { get; set; }
}
