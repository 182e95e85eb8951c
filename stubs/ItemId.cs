// Stand-in for the Torritix TechHub SDK's item identifier.
namespace Torritix.TechHub.Sdk.Common.Identifiers;

/// <summary> Identifies one collected item, or all of them. </summary>
public sealed class ItemId(string id)
{
    private const string AllId = "*";

    /// <summary> Asks a plug-in for every item. </summary>
    public static ItemId All { get; } = new(AllId);

    public bool IsAll => id == AllId;

    public override string ToString() => id;
}
