// Stand-in for Windows' WMI (System.Management): one instance of a WMI class with its properties.
namespace System.Management;

public sealed class ManagementObject(IDictionary<string, object?> properties) : IDisposable
{
    /// <summary>
    /// A property that is missing gives null here, unlike System.Management, which throws.
    /// </summary>
    private readonly Dictionary<string, object?> _properties = new(properties, StringComparer.OrdinalIgnoreCase);

    /// <summary> The property's value, looked up ignoring case as WMI does; null when there is none. </summary>
    public object? this[string propertyName] => _properties.GetValueOrDefault(propertyName);

    public void Dispose()
    {
    }
}
