// Stand-in for the Torritix TechHub framework's base class of collector plug-ins.
using System.Reflection;

using Torritix.TechHub.Common.Attributes;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;

namespace Torritix.TechHub.Common.Utilities.BaseClasses;

/// <summary> Base class of a collector plug-in: the host runs it through <see cref="Collect"/>. </summary>
public abstract class BaseCollectorPlugin(string logId)
{
    protected readonly IDtpLog _log = new StandardErrorLog(logId);

    /// <summary> Runs the plug-in's method marked [CollectionMethod] and returns its items. </summary>
    public IEnumerable<object> Collect(ItemId itemId, CancellationToken cancellationToken)
    {
        var method = GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
            .Single(m => m.IsDefined(typeof(CollectionMethodAttribute)));
        return (IEnumerable<object>)method.Invoke(this, BindingFlags.DoNotWrapExceptions, null, [itemId, cancellationToken], null)!;
    }
}
