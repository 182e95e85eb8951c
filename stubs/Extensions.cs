// Stand-in for the Torritix TechHub SDK's extensions of WMI objects and CIM_DATETIME strings.
using System.Globalization;
using System.Management;

namespace Torritix.TechHub.Sdk.Common.Utilities.Extensions;

public static class ManagementObjectExtensions
{
    /// <summary> The property converted to T, or defaultValue when the object has no such property or it is null. </summary>
    public static T GetValueOrDefault<T>(this ManagementObject managementObject, string propertyName, T defaultValue)
        => managementObject[propertyName] is { } value ? (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture) : defaultValue;
}

public static class DateTimeExtensions
{
    /// <summary> A CIM_DATETIME (yyyyMMddHHmmss.ffffff±UUU, UUU minutes from UTC) as a UTC DateTime, or default when malformed. </summary>
    public static DateTime ConvertToUtcDateTime(this string cimDateTime)
    {
        if (cimDateTime.Length != 25
            || !DateTime.TryParseExact(cimDateTime[..21], "yyyyMMddHHmmss.ffffff", CultureInfo.InvariantCulture, DateTimeStyles.None, out var local)
            || !int.TryParse(cimDateTime[21..], NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out var offsetMinutes))
        {
            return default;
        }

        return DateTime.SpecifyKind(local.AddMinutes(-offsetMinutes), DateTimeKind.Utc);
    }
}
