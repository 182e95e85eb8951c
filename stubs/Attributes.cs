// Stand-in for the Torritix TechHub framework's plug-in attributes.
namespace Torritix.TechHub.Common.Attributes;

/// <summary> Marks the class that the agent loads as a plug-in. </summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class DtpPluginAttribute(string id, string name, string description) : Attribute
{
    public string Id { get; } = id;

    public string Name { get; } = name;

    public string Description { get; } = description;
}

/// <summary> Marks the plug-in method that the agent runs to collect items. </summary>
[AttributeUsage(AttributeTargets.Method)]
public sealed class CollectionMethodAttribute : Attribute;
