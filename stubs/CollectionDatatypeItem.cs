// Stand-in for the Torritix TechHub framework's collected item.
using Torritix.TechHub.Sdk.Common.Identifiers;

namespace Torritix.TechHub.Common;

/// <summary> One item that a plug-in collected. </summary>
public class CollectionDatatypeItem<T>(T datatype, ItemId itemId, DateTimeOffset collectionTime)
{
    public T Datatype { get; } = datatype;

    public ItemId ItemId { get; } = itemId;

    public DateTimeOffset CollectionTime { get; } = collectionTime;
}
