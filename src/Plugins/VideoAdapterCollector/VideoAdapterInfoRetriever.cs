/*
 * Collects one record per video controller that the WMI class Win32_VideoController reports, and
 * adds details from the DirectX registry area and from a device enumeration.
 * GetAllVideoAdapterInfo runs the query and passes each ManagementObject to
 * CreateVideoAdapterInfoEx. That method reads the object's properties and turns numeric codes into
 * enum values through the lookup tables. It also calls GetVideoCardDriverData and
 * GetDisplayMemoryInformation with the controller's Name to fill in manufacturer, location and
 * memory sizes. Both helpers catch their own failures and fall back to empty strings or zeros. A
 * controller that lacks a DeviceId or throws is logged and left out, while a null query result is
 * thrown to the caller.
 */
using System.Management;

using Microsoft.Win32;

using Google.Protobuf.WellKnownTypes;

using Torritix.TechHub.Datatypes;
using Torritix.TechHub.Sdk.Common;
using Torritix.TechHub.Sdk.Common.Utilities.Extensions;
using Torritix.TechHub.Sdk.Common.Utilities.Helpers;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;

using static Torritix.TechHub.Datatypes.VideoAdapterInfo.Types;

using DateTimeExtensions = Torritix.TechHub.Sdk.Common.Utilities.Extensions.DateTimeExtensions;

namespace Torritix.TechHub.Plugins;
public class VideoAdapterInfoRetriever : IVideoAdapterInfoRetriever
{
    /// <summary>
    /// Each failure path logs VideoAdapterCollector.ErrorMessage through Error, then its own detail
    /// through Debug, passing the exception when there is one.
    /// </summary>
    private readonly IDtpLog _log;
    /// <summary>
    /// Passed as the class GUID to DeviceEnumeration.GetAllDevInfoForClassGuid;
    /// GetVideoCardDriverData searches the devices it returns.
    /// </summary>
    private const string DisplayGUID = "{4d36e968-e325-11ce-bfc1-08002be10318}";
    /// <summary>
    /// Query helper for Win32_VideoController; GetAllVideoAdapterInfo calls Get on it once per call
    /// and treats a null result as a failed query.
    /// </summary>
    private readonly SmarterWmiHelper _win32VideoController = new("Win32_VideoController");
    /// <summary>
    /// Maps Availability codes 1 through 21; any other value, including the 0u default passed to
    /// GetValueOrDefault, becomes VideoAvailability.Unknown where the table is read.
    /// </summary>
    private readonly IReadOnlyDictionary<uint, VideoAvailability> AvailabilitiesDict = new Dictionary<uint, VideoAvailability>
        ([
            new(1, VideoAvailability.Other),
            new(2, VideoAvailability.Unknown),
            new(3, VideoAvailability.Running),
            new(4, VideoAvailability.Warning),
            new(5, VideoAvailability.Testing),
            new(6, VideoAvailability.NotApplicable),
            new(7, VideoAvailability.PowerOff),
            new(8, VideoAvailability.OffLine),
            new(9, VideoAvailability.OffDuty),
            new(10, VideoAvailability.Degraded),
            new(11, VideoAvailability.NotInstalled),
            new(12, VideoAvailability.InstallError),
            new(13, VideoAvailability.PowerSave_Unknown),
            new(14, VideoAvailability.PowerSave_LowPowerMode),
            new(15, VideoAvailability.PowerSave_Standby),
            new(16, VideoAvailability.PowerCycle),
            new(17, VideoAvailability.PowerSave_Warning),
            new(18, VideoAvailability.Paused),
            new(19, VideoAvailability.NotReady),
            new(20, VideoAvailability.NotConfigured),
            new(21, VideoAvailability.Quiesced),
        ]);

    /// <summary>
    /// Unlike the other tables this one has a key 0, so the 0u default given to GetValueOrDefault
    /// maps to WorkingProperly rather than to a fallback; 32 and any code above 33 have no entry
    /// and become UnknowIssue, the same value that 33 maps to.
    /// </summary>
    private readonly IReadOnlyDictionary<uint, VideoConfigManagerErrorCode> ErrorDict = new Dictionary<uint, VideoConfigManagerErrorCode>
        ([
            new(0, VideoConfigManagerErrorCode.WorkingProperly),
            new(1, VideoConfigManagerErrorCode.NotConfiguredCorrectly),
            new(2, VideoConfigManagerErrorCode.WindowsCannotLoadDriver),
            new(3, VideoConfigManagerErrorCode.DriverMayBeCorrupted),
            new(4, VideoConfigManagerErrorCode.CannotCommunicateWithHW),
            new(5, VideoConfigManagerErrorCode.DriverIsRequiringAnotherDevice),
            new(6, VideoConfigManagerErrorCode.NotEnoughServiceResources),
            new(7, VideoConfigManagerErrorCode.TerminatedByUser),
            new(8, VideoConfigManagerErrorCode.ConfigurationOrLogSettings),
            new(9, VideoConfigManagerErrorCode.ConfigDataForThisHW),
            new(10, VideoConfigManagerErrorCode.SetupError),
            new(11, VideoConfigManagerErrorCode.PleaseInstall),
            new(12, VideoConfigManagerErrorCode.ConflictOrDataError),
            new(13, VideoConfigManagerErrorCode.KernalLogConfig),
            new(14, VideoConfigManagerErrorCode.NeedReboot),
            new(15, VideoConfigManagerErrorCode.MayBeDisabled),
            new(16, VideoConfigManagerErrorCode.CannotBeDetected),
            new(17, VideoConfigManagerErrorCode.HWCausingProblem),
            new(18, VideoConfigManagerErrorCode.ReInstallDrivers),
            new(19, VideoConfigManagerErrorCode.NotRetrieveDevicePropertiesFromRegistry),
            new(20, VideoConfigManagerErrorCode.DriverFailedToLoad),
            new(21, VideoConfigManagerErrorCode.DriverIsRestart),
            new(22, VideoConfigManagerErrorCode.Disabled),
            new(23, VideoConfigManagerErrorCode.RequestResourceFailure),
            new(24, VideoConfigManagerErrorCode.NotExistOrNotWork),
            new(25, VideoConfigManagerErrorCode.ErrorInWriteRegistries),
            new(26, VideoConfigManagerErrorCode.Suspending),
            new(27, VideoConfigManagerErrorCode.FreeIncompletedRequest),
            new(28, VideoConfigManagerErrorCode.OpearteSymbolicLink),
            new(29, VideoConfigManagerErrorCode.LegacyHWConfiguration),
            new(30, VideoConfigManagerErrorCode.ErrorInLogConfig),
            new(31, VideoConfigManagerErrorCode.ErrorIntoOutputPort),
            new(33, VideoConfigManagerErrorCode.UnknowIssue),
        ]);

    /// <summary>
    /// Scan mode codes 1 to 4; any other value becomes VideoScanMode.Unknown.
    /// </summary>
    private readonly IReadOnlyDictionary<uint, VideoScanMode> ScanModeDict = new Dictionary<uint, VideoScanMode>
        ([
            new(1, VideoScanMode.Other),
            new(2, VideoScanMode.Unknown),
            new(3, VideoScanMode.Interlaced),
            new(4, VideoScanMode.Non_Interlaced),
        ]);

    /// <summary>
    /// Dither type codes 1 to 6, looked up in the same way as the other tables.
    /// </summary>
    private readonly IReadOnlyDictionary<uint, VideoDitherType> DitherTypeDict = new Dictionary<uint, VideoDitherType>
        ([
            new(1, VideoDitherType.Other),
            new(2, VideoDitherType.Unknown),
            new(3, VideoDitherType.No_Dithering),
            new(4, VideoDitherType.Ordered_Dither),
            new(5, VideoDitherType.Spatial_Dither),
            new(6, VideoDitherType.Temporal_Dither),
        ]);

    /// <summary>
    /// Architecture codes 1 to 12 plus 160; any other value becomes VideoArchitectureType.Unknown.
    /// </summary>
    private readonly IReadOnlyDictionary<uint, VideoArchitectureType> ArchitectureDict = new Dictionary<uint, VideoArchitectureType>
        ([
            new(1, VideoArchitectureType.Other),
            new(2, VideoArchitectureType.Unknown),
            new(3, VideoArchitectureType.CGA),
            new(4, VideoArchitectureType.EGA),
            new(5, VideoArchitectureType.VGA),
            new(6, VideoArchitectureType.SVGA),
            new(7, VideoArchitectureType.MDA),
            new(8, VideoArchitectureType.HGC),
            new(9, VideoArchitectureType.MCGA),
            new(10, VideoArchitectureType._8514A),
            new(11, VideoArchitectureType.XGA),
            new(12, VideoArchitectureType.Linear_Frame_Buffer),
            new(160, VideoArchitectureType.Undefined_160),
        ]);

    /// <summary>
    /// Memory type codes 1 to 13; any other value becomes VideoMemoryModuleType.Unknown.
    /// </summary>
    private readonly IReadOnlyDictionary<uint, VideoMemoryModuleType> MemoryTypeDict = new Dictionary<uint, VideoMemoryModuleType>
        ([
            new(1, VideoMemoryModuleType.Other),
            new(2, VideoMemoryModuleType.Unknown),
            new(3, VideoMemoryModuleType.VRAM),
            new(4, VideoMemoryModuleType.DRAM),
            new(5, VideoMemoryModuleType.SRAM),
            new(6, VideoMemoryModuleType.WRAM),
            new(7, VideoMemoryModuleType.EDO_RAM),
            new(8, VideoMemoryModuleType.Burst_Synchronous_DRAM),
            new(9, VideoMemoryModuleType.Pipelined_Burst_SRAM),
            new(10, VideoMemoryModuleType.CDRAM),
            new(11, VideoMemoryModuleType._3DRAM),
            new(12, VideoMemoryModuleType.SDRAM),
            new(13, VideoMemoryModuleType.SGRAM),
        ]);

    /// <summary>
    /// Stores only the logger; the WMI helper and the lookup tables come from their field
    /// initializers, which run before this body.
    /// </summary>
    public VideoAdapterInfoRetriever(IDtpLog log)
    {
        _log = log;
    }
    /// <summary>
    /// Returns DedicatedVideoMemory and SharedSystemMemory, parsed as ulong and in that order, from
    /// the first subkey under HKLM SOFTWARE\Microsoft\DirectX whose Description equals deviceName
    /// exactly. With no match, or on any exception, it returns whatever was parsed so far. If
    /// DedicatedVideoMemory parses but SharedSystemMemory is missing or not a number, the result is
    /// (dedicated, 0); most failures give (0, 0).
    /// </summary>
    private Tuple<ulong, ulong> GetDisplayMemoryInformation(string deviceName)
    {
        ulong dedicatedVideoMemory = 0;
        ulong shareVideoMemory = 0;
        try
        {
            using var registryKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\DirectX\\");
            // Walks the subkeys by index up to SubKeyCount and reads the name list again on each
            // pass. If the DirectX key does not exist, OpenSubKey returns null, and the
            // SubKeyCount access throws into the catch below.
            for (int idx = 0; idx != registryKey.SubKeyCount; ++idx)
            {
                using var displayCardRegistryKey = registryKey.OpenSubKey(registryKey.GetSubKeyNames()[idx]);
                // Subkeys without a Description are skipped rather than compared.
                if (displayCardRegistryKey.GetValue("Description") != null)
                {
                    if (deviceName == displayCardRegistryKey.GetValue("Description").ToString())
                    {
                        // Both values are read as text and then parsed; a missing value makes
                        // ToString throw and a non-numeric one makes Parse throw, and either ends
                        // in the catch.
                        dedicatedVideoMemory = ulong.Parse(displayCardRegistryKey.GetValue("DedicatedVideoMemory").ToString());
                        shareVideoMemory = ulong.Parse(displayCardRegistryKey.GetValue("SharedSystemMemory").ToString());
                        return Tuple.Create(dedicatedVideoMemory, shareVideoMemory);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Logged and swallowed, so memory sizes stay optional for CreateVideoAdapterInfoEx.
            _log.Error(VideoAdapterCollector.ErrorMessage).Debug(ex, "GetDisplayMemoryInformation: An exception occurred getting Video Adapter Memory Information.");
        }
        return Tuple.Create(dedicatedVideoMemory, shareVideoMemory);
    }
    /// <summary>
    /// Returns (Manufacturer, Location) of the first device enumerated for DisplayGUID whose Name
    /// or Description equals deviceName. No match, an empty enumeration or any exception gives a
    /// pair of empty strings, which the caller stores as they are.
    /// </summary>
    private Tuple<string, string> GetVideoCardDriverData(string deviceName)
    {
        try
        {
            List<DeviceEnumeration.DeviceInformation> output = [];
            DeviceEnumeration.GetAllDevInfoForClassGuid(DisplayGUID, output);

            // The exception thrown for an empty result is taken by this method's own catch, which
            // logs it a second time, and the method then returns empty strings, so the throw never
            // reaches CreateVideoAdapterInfoEx.
            if (output?.Count is null or 0)
            {
                var error = "Unknown error during device enumration for Diplay Class";
                _log.Error(VideoAdapterCollector.ErrorMessage).Debug(error);

                throw new NotSupportedException(error);
            }

            foreach (var item in output)
            {
                // Exact, case-sensitive comparison against either field; the first device in
                // enumeration order that matches wins.
                if (item.Name == deviceName || item.Description == deviceName)
                {
                    return new Tuple<string, string>(item.Manufacturer, item.Location);
                }
            }
        }
        catch (Exception ex)
        {
            _log.Error(VideoAdapterCollector.ErrorMessage).Debug(ex, "GetVideoCardDriverData: An exception occurred getting Video Adapter Driver Data.");
        }
        return Tuple.Create(string.Empty, string.Empty);
    }
    /// <summary>
    /// Builds one VideoAdapterInfoEx from a Win32_VideoController object. Returns null when
    /// DeviceId is empty or any step throws, and GetAllVideoAdapterInfo then skips that controller.
    /// </summary>
    private VideoAdapterInfoEx? CreateVideoAdapterInfoEx(ManagementObject m)
    {
        try
        {
            // DeviceId is the one property checked before anything else is collected; without it
            // this controller produces no record.
            string deviceId = m.GetValueOrDefault<string>("DeviceId", string.Empty);
            if (string.IsNullOrEmpty(deviceId))
            {
                _log.Error(VideoAdapterCollector.ErrorMessage).Debug("Somehow the instanceGuid of this video controller is empty or null, cannot proceed.");
                return null;
            }

            var driverDate = m.GetValueOrDefault("DriverDate", string.Empty).ConvertToUtcDateTime();
            string deviceName = m.GetValueOrDefault("Name", string.Empty);

            string deviceInstanceId = m.GetValueOrDefault("DeviceInstanceId", string.Empty);
            // An empty or whitespace DeviceInstanceId falls back to PNPDeviceId. The chosen value
            // feeds both InstanceId and DeviceInstanceId, so when both are empty the InstanceId is
            // just "VideoAdapter_".
            deviceInstanceId = !string.IsNullOrWhiteSpace(deviceInstanceId) ? deviceInstanceId : m.GetValueOrDefault("PNPDeviceId", string.Empty);

            // Both lookups use the WMI Name, while videoData.Name below comes from Caption;
            // neither helper throws, so failures here only leave empty strings or zeros.
            var (manufacturer, location) = GetVideoCardDriverData(deviceName);
            var (dedicatedVideoMemory, sharedVideoMemory) = GetDisplayMemoryInformation(deviceName);

            // CollectionTime is taken as each controller is processed, so records from one call
            // can carry slightly different times.
            var videoInfoEx = new VideoAdapterInfoEx
            {
                InstanceId = $"VideoAdapter_{deviceInstanceId}",
                CollectionTime = DateTimeOffset.UtcNow,
            };

            // Map the Wmi classes from Win32_VideoController
            var videoData = new VideoAdapterInfo();
            videoData.AdapterCompatibility = m.GetValueOrDefault<string>("AdapterCompatibility", string.Empty);
            videoData.AdapterDACType = m.GetValueOrDefault<string>("AdapterDACType", string.Empty);
            videoData.AdapterRAMInBytes = m.GetValueOrDefault<uint>("AdapterRAM", 0u);
            // Each enum field follows one pattern: read the code with a 0u default, look it up,
            // and use a fixed fallback when the key is absent; for example Availability 3 gives
            // Running, while 0 or 22 gives Unknown.
            videoData.Availability = AvailabilitiesDict.TryGetValue(m.GetValueOrDefault("Availability", 0u), out var availability) ? availability : VideoAvailability.Unknown;
            videoData.Name = m.GetValueOrDefault<string>("Caption", string.Empty);
            // Because 0 is a key here, a controller that reports 0 and one whose value comes back
            // as the 0u default both become WorkingProperly; 32 becomes UnknowIssue.
            videoData.ConfigManagerErrorCode = ErrorDict.TryGetValue(m.GetValueOrDefault("ConfigManagerErrorCode", 0u), out var error) ? error : VideoConfigManagerErrorCode.UnknowIssue;
            videoData.CurrentBitsPerPixel = m.GetValueOrDefault<uint>("CurrentBitsPerPixel", 0u);
            videoData.CurrentRefreshRateInHertz = m.GetValueOrDefault<uint>("CurrentRefreshRate", 0u);
            videoData.CurrentHorizontalResolutionInPixels = m.GetValueOrDefault<uint>("CurrentHorizontalResolution", 0u);
            videoData.CurrentNumberOfColors = m.GetValueOrDefault<ulong>("CurrentNumberOfColors", 0ul);
            videoData.CurrentScanMode = ScanModeDict.TryGetValue(m.GetValueOrDefault("CurrentScanMode", 0u), out var mode) ? mode : VideoScanMode.Unknown;
            videoData.CurrentVerticalResolutionInPixels = m.GetValueOrDefault<uint>("CurrentVerticalResolution", 0u);
            // A fixed label, not the WMI Description property.
            videoData.Description = "Video Card";
            videoData.DeviceID = deviceId;
            videoData.DitherType = DitherTypeDict.TryGetValue(m.GetValueOrDefault("DitherType", 0u), out var type) ? type : VideoDitherType.Temporal_Dither;
            // A default DateTime leaves DriverDate null. Any other value goes to
            // Timestamp.FromDateTime, which throws for a DateTime whose Kind is not Utc; that
            // would send this controller to the catch and drop it.
            videoData.DriverDate = driverDate == default(DateTime) ? null : Timestamp.FromDateTime(driverDate);
            videoData.DriverVersion = m.GetValueOrDefault("DriverVersion", string.Empty);
            videoData.InfFilename = m.GetValueOrDefault("InfFilename", string.Empty);
            videoData.InfSection = m.GetValueOrDefault("InfSection", string.Empty);
            videoData.InstalledDisplayDrivers = m.GetValueOrDefault("InstalledDisplayDrivers", string.Empty);
            videoData.MaxRefreshRateInHertz = m.GetValueOrDefault<uint>("MaxRefreshRate", 0u);
            videoData.MinRefreshRateInHertz = m.GetValueOrDefault<uint>("MinRefreshRate", 0u);
            videoData.Monochrome = m.GetValueOrDefault<bool>("Monochrome", false);
            videoData.DeviceInstanceId = deviceInstanceId;
            videoData.Status = m.GetValueOrDefault("Status", string.Empty);
            videoData.VideoArchitecture = ArchitectureDict.TryGetValue(m.GetValueOrDefault("VideoArchitecture", 0u), out var arch) ? arch : VideoArchitectureType.Unknown;
            videoData.VideoMemoryType = MemoryTypeDict.TryGetValue(m.GetValueOrDefault("VideoMemoryType", 0u), out var vmtype) ? vmtype : VideoMemoryModuleType.Unknown;
            videoData.VideoModeDescription = m.GetValueOrDefault("VideoModeDescription", string.Empty);
            videoData.VideoProcessor = m.GetValueOrDefault("VideoProcessor", string.Empty);

            // Unlike the fields above, these four come from device enumeration and the DirectX
            // registry, not from the WMI object.
            videoData.Manufacturer = manufacturer;
            videoData.Location = location;
            videoData.DedicatedVideoMemoryInBytes = dedicatedVideoMemory;
            videoData.SharedAdapterMemoryInBytes = sharedVideoMemory;

            videoData.Capability.Add("VideoAdapter");
            videoInfoEx.Info = videoData;

            return videoInfoEx;
        }
        catch (Exception ex)
        {
            // Any exception while reading properties or building the record drops only this
            // controller; the loop in GetAllVideoAdapterInfo goes on with the next one.
            _log.Error(VideoAdapterCollector.ErrorMessage).Debug(ex, "CreateVideoAdapterInfoEx: An exception occurred while creating VideoAdapterInfoEx.");
            return null;
        }
    }
    /// <summary>
    /// Runs the WMI query and converts each controller, keeping only those for which
    /// CreateVideoAdapterInfoEx returns a record, in the order the query yields them. A null query
    /// result is logged and thrown as NotSupportedException; per-controller failures are logged and
    /// skipped, so the returned list may be empty.
    /// </summary>
    public List<VideoAdapterInfoEx> GetAllVideoAdapterInfo()
    {
        using var queryResult = _win32VideoController.Get();
        if (queryResult is null)
        {
            var error = "Unknown error during WMI query, class: Win32_VideoController";
            _log.Error(VideoAdapterCollector.ErrorMessage).Debug(error);
            throw new NotSupportedException(error);
        }

        // Capacity is set to the result count, which is the most records the list can get since
        // failed controllers are skipped.
        List<VideoAdapterInfoEx> videoAdapterInfoExs = new(queryResult.Count());
        foreach (var videoController in queryResult)
        {
            // Each ManagementObject is disposed once it has been handled, whether or not a record
            // came from it; the collection itself is disposed by the using on queryResult.
            using (videoController)
            {
                var videoAdapterInfoEx = CreateVideoAdapterInfoEx(videoController);
                if (videoAdapterInfoEx is null)
                {
                    _log.Error(VideoAdapterCollector.ErrorMessage).Debug("GetAllVideoAdapterInfo: Fail to get this video adapter info, skip to next.");
                    continue;
                }

                videoAdapterInfoExs.Add(videoAdapterInfoEx);
            }
        }

        return videoAdapterInfoExs;
    }
}
