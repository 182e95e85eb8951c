// Stand-in for the Torritix TechHub SDK's log.
namespace Torritix.TechHub.Sdk.Common.Utilities.Logging;

public interface IDtpLog
{
    IDtpLog Error(string message);

    void Debug(string message);

    void Debug(Exception exception, string message);
}

/// <summary> Writes each message to standard error, tagged with the log id. </summary>
public sealed class StandardErrorLog(string logId) : IDtpLog
{
    public IDtpLog Error(string message)
    {
        Console.Error.WriteLine($"[{logId}] ERROR {message}");
        return this;
    }

    public void Debug(string message) => Console.Error.WriteLine($"[{logId}] DEBUG {message}");

    public void Debug(Exception exception, string message) => Debug($"{message} {exception.GetType().Name}: {exception.Message}");
}
