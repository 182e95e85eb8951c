// Stand-in for the Torritix TechHub datatype of one video adapter, written by hand from what the plug-in sets.
using Google.Protobuf.WellKnownTypes;

namespace Torritix.TechHub.Datatypes;

/// <summary> One video adapter. </summary>
public class VideoAdapterInfo
{
    public string AdapterCompatibility { get; set; } = string.Empty;
    public string AdapterDACType { get; set; } = string.Empty;
    public uint AdapterRAMInBytes { get; set; }
    public Types.VideoAvailability Availability { get; set; }
    public string Name { get; set; } = string.Empty;
    public Types.VideoConfigManagerErrorCode ConfigManagerErrorCode { get; set; }
    public uint CurrentBitsPerPixel { get; set; }
    public uint CurrentRefreshRateInHertz { get; set; }
    public uint CurrentHorizontalResolutionInPixels { get; set; }
    public ulong CurrentNumberOfColors { get; set; }
    public Types.VideoScanMode CurrentScanMode { get; set; }
    public uint CurrentVerticalResolutionInPixels { get; set; }
    public string Description { get; set; } = string.Empty;
    public string DeviceID { get; set; } = string.Empty;
    public Types.VideoDitherType DitherType { get; set; }
    public Timestamp? DriverDate { get; set; }
    public string DriverVersion { get; set; } = string.Empty;
    public string InfFilename { get; set; } = string.Empty;
    public string InfSection { get; set; } = string.Empty;
    public string InstalledDisplayDrivers { get; set; } = string.Empty;
    public uint MaxRefreshRateInHertz { get; set; }
    public uint MinRefreshRateInHertz { get; set; }
    public bool Monochrome { get; set; }
    public string DeviceInstanceId { get; set; } = string.Empty;
    public string Status { get; set; } = string.Empty;
    public Types.VideoArchitectureType VideoArchitecture { get; set; }
    public Types.VideoMemoryModuleType VideoMemoryType { get; set; }
    public string VideoModeDescription { get; set; } = string.Empty;
    public string VideoProcessor { get; set; } = string.Empty;
    public string Manufacturer { get; set; } = string.Empty;
    public string Location { get; set; } = string.Empty;
    public ulong DedicatedVideoMemoryInBytes { get; set; }
    public ulong SharedAdapterMemoryInBytes { get; set; }
    public List<string> Capability { get; } = [];

    public static class Types
    {
        public enum VideoAvailability
        {
            Other, Unknown, Running, Warning, Testing, NotApplicable, PowerOff, OffLine, OffDuty, Degraded, NotInstalled,
            InstallError, PowerSave_Unknown, PowerSave_LowPowerMode, PowerSave_Standby, PowerCycle, PowerSave_Warning,
            Paused, NotReady, NotConfigured, Quiesced,
        }

        public enum VideoConfigManagerErrorCode
        {
            WorkingProperly, NotConfiguredCorrectly, WindowsCannotLoadDriver, DriverMayBeCorrupted, CannotCommunicateWithHW,
            DriverIsRequiringAnotherDevice, NotEnoughServiceResources, TerminatedByUser, ConfigurationOrLogSettings,
            ConfigDataForThisHW, SetupError, PleaseInstall, ConflictOrDataError, KernalLogConfig, NeedReboot, MayBeDisabled,
            CannotBeDetected, HWCausingProblem, ReInstallDrivers, NotRetrieveDevicePropertiesFromRegistry, DriverFailedToLoad,
            DriverIsRestart, Disabled, RequestResourceFailure, NotExistOrNotWork, ErrorInWriteRegistries, Suspending,
            FreeIncompletedRequest, OpearteSymbolicLink, LegacyHWConfiguration, ErrorInLogConfig, ErrorIntoOutputPort, UnknowIssue,
        }

        public enum VideoScanMode { Other, Unknown, Interlaced, Non_Interlaced }

        public enum VideoDitherType { Other, Unknown, No_Dithering, Ordered_Dither, Spatial_Dither, Temporal_Dither }

        public enum VideoArchitectureType
        {
            Other, Unknown, CGA, EGA, VGA, SVGA, MDA, HGC, MCGA, _8514A, XGA, Linear_Frame_Buffer, Undefined_160,
        }

        public enum VideoMemoryModuleType
        {
            Other, Unknown, VRAM, DRAM, SRAM, WRAM, EDO_RAM, Burst_Synchronous_DRAM, Pipelined_Burst_SRAM, CDRAM, _3DRAM, SDRAM, SGRAM,
        }
    }
}
