/*
 * Tests the VideoAdapter collector against a machine file written for each case. The file holds
 * Win32_VideoController instances and display devices, STANDIN_MACHINE points at it, and items are
 * collected as the host does. The stub helpers read the file on each query, so the variable must
 * be set before collecting and every item enumerated before it is cleared. The cases cover item
 * ids, field mapping, code conversion, device lookup and failures.
 */
using System.Text.Json;

using Torritix.Client.Framework.Interfaces;
using Torritix.TechHub.Common;
using Torritix.TechHub.Datatypes;
using Torritix.TechHub.Plugins;
using Torritix.TechHub.Sdk.Common.Identifiers;

using Xunit;

using static Torritix.TechHub.Datatypes.VideoAdapterInfo.Types;

// STANDIN_MACHINE is one variable for the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Torritix.TechHub.Plugins.Tests;

public class VideoAdapterCollectorTests
{
    /// <summary>
    /// Devices are stored under this setup class; the expected Manufacturer and Location only
    /// appear if the collector asks for this class.
    /// </summary>
    private const string DisplayGuid = "{4d36e968-e325-11ce-bfc1-08002be10318}";

    /// <summary> Writes a machine file with these controllers and display devices, and collects as the host does. </summary>
    private static List<CollectionDatatypeItem<VideoAdapterInfo>> Collect(ItemId itemId, object[] controllers, object[]? devices = null)
    {
        // A fresh name per call keeps one test's file from being read by another.
        var path = Path.Combine(Path.GetTempPath(), $"machine-{Guid.NewGuid():N}.json");
        File.WriteAllText(path, JsonSerializer.Serialize(new
        {
            wmi = new Dictionary<string, object[]> { ["Win32_VideoController"] = controllers },
            devices = new Dictionary<string, object[]> { [DisplayGuid] = devices ?? [] },
        }));
        Environment.SetEnvironmentVariable("STANDIN_MACHINE", path);
        try
        {
            // ToList runs inside the try, so items are produced while the file still exists.
            // Collect may hand back a lazy sequence that only queries when enumerated.
            return new VideoAdapterCollector(new StandInAgent()).Collect(itemId, CancellationToken.None)
                .Cast<CollectionDatatypeItem<VideoAdapterInfo>>().ToList();
        }
        finally
        {
            Environment.SetEnvironmentVariable("STANDIN_MACHINE", null);
            File.Delete(path);
        }
    }

    /// <summary>
    /// The first controller sets values near the limits of their types: AdapterRAM just under
    /// uint.MaxValue, and a colour count one above it, so it needs a ulong. The second gives only
    /// its ids and name.
    /// </summary>
    private static readonly object[] TwoControllers =
    [
        new
        {
            DeviceID = "VideoController1", PNPDeviceID = @"PCI\VEN_10DE&DEV_2484", Name = "GeForce", Caption = "GeForce",
            AdapterRAM = 4293918720u, Availability = 3, CurrentNumberOfColors = 4294967296ul, Monochrome = true, VideoArchitecture = 10,
        },
        new { DeviceID = "VideoController2", PNPDeviceID = @"PCI\VEN_8086&DEV_4680", Name = "UHD" },
    ];

    [Fact]
    public void CollectsAllAdapters()
    {
        var items = Collect(ItemId.All, TwoControllers);

        // Item ids are expected as "VideoAdapter_" plus the PNP device id, in controller order.
        Assert.Equal([@"VideoAdapter_PCI\VEN_10DE&DEV_2484", @"VideoAdapter_PCI\VEN_8086&DEV_4680"], items.Select(i => i.ItemId.ToString()));
        var first = items[0].Datatype;
        // No Description was given, yet "Video Card" is expected.
        Assert.Equal(("VideoController1", "GeForce", "Video Card"), (first.DeviceID, first.Name, first.Description));
        Assert.Equal((4293918720u, 4294967296ul, true), (first.AdapterRAMInBytes, first.CurrentNumberOfColors, first.Monochrome));
        // The codes are shifted rather than cast: 3 gives Running, the enum's third member, and 10
        // gives _8514A, its tenth.
        Assert.Equal((VideoAvailability.Running, VideoArchitectureType._8514A), (first.Availability, first.VideoArchitecture));
        Assert.Equal(["VideoAdapter"], first.Capability);
    }

    [Fact]
    public void CollectsOneAdapterByInstanceIdIgnoringCase_AndRejectsAnUnknownOne()
    {
        // A lowercased id still matches, so lookup is expected to ignore case.
        var item = Assert.Single(Collect(new ItemId(@"videoadapter_pci\ven_8086&dev_4680"), TwoControllers));
        Assert.Equal("VideoController2", item.Datatype.DeviceID);

        var error = Assert.Throws<ArgumentOutOfRangeException>(() => Collect(new ItemId("VideoAdapter_none"), TwoControllers));
        Assert.Contains("VideoAdapter_none does not exist", error.Message);
    }

    [Fact]
    public void CodesOutsideTheMapsFallBack()
    {
        var info = Assert.Single(Collect(ItemId.All, [new { DeviceID = "1", Availability = 99, ConfigManagerErrorCode = 32, CurrentScanMode = 9 }])).Datatype;

        Assert.Equal(VideoAvailability.Unknown, info.Availability);
        Assert.Equal(VideoConfigManagerErrorCode.UnknowIssue, info.ConfigManagerErrorCode);
        Assert.Equal(VideoScanMode.Unknown, info.CurrentScanMode);
        // With no DitherType given, Temporal_Dither is expected, not Unknown.
        Assert.Equal(VideoDitherType.Temporal_Dither, info.DitherType);
        Assert.Equal((VideoArchitectureType.Unknown, VideoMemoryModuleType.Unknown), (info.VideoArchitecture, info.VideoMemoryType));
    }

    [Fact]
    public void SkipsAControllerWithoutDeviceId()
    {
        // Only the second controller has a DeviceID, so it is the one item.
        var item = Assert.Single(Collect(ItemId.All, [new { PNPDeviceID = "A", Name = "No id" }, new { DeviceID = "2", PNPDeviceID = "B" }]));

        Assert.Equal("VideoAdapter_B", item.ItemId.ToString());
    }

    [Fact]
    public void InstanceIdComesFromDeviceInstanceIdElsePnpDeviceId()
    {
        var items = Collect(ItemId.All, [new { DeviceID = "1", DeviceInstanceId = "INSTANCE", PNPDeviceID = "PNP1" }, new { DeviceID = "2", PNPDeviceID = "PNP2" }]);

        Assert.Equal(["VideoAdapter_INSTANCE", "VideoAdapter_PNP2"], items.Select(i => i.ItemId.ToString()));
        Assert.Equal(["INSTANCE", "PNP2"], items.Select(i => i.Datatype.DeviceInstanceId));
    }

    [Fact]
    public void ManufacturerAndLocationComeFromTheDisplayDeviceNamedLikeTheAdapter()
    {
        object[] devices =
        [
            new { Name = "Other", Description = "GeForce", Manufacturer = "NVIDIA", Location = "PCI bus 1" },
            new { Name = "UHD", Description = "Intel display", Manufacturer = "Intel", Location = "PCI bus 0" },
        ];
        // GeForce matches the device whose Description is GeForce, UHD matches the device named
        // UHD, and Radeon matches none, so it gets empty strings.
        var items = Collect(ItemId.All, [new { DeviceID = "1", Name = "GeForce" }, new { DeviceID = "2", Name = "UHD" }, new { DeviceID = "3", Name = "Radeon" }], devices);

        Assert.Equal([("NVIDIA", "PCI bus 1"), ("Intel", "PCI bus 0"), ("", "")], items.Select(i => (i.Datatype.Manufacturer, i.Datatype.Location)));
    }

    [Fact]
    public void DriverDateIsTheUtcInstant_AndNullWithoutOne()
    {
        // +060 means 60 minutes ahead of UTC, so 12:30 local becomes 11:30 UTC.
        var items = Collect(ItemId.All, [new { DeviceID = "1", DriverDate = "20231207123000.000000+060" }, new { DeviceID = "2" }]);

        Assert.Equal(new DateTime(2023, 12, 7, 11, 30, 0, DateTimeKind.Utc), items[0].Datatype.DriverDate!.ToDateTime());
        Assert.Null(items[1].Datatype.DriverDate);
    }

    [Fact]
    public void WithoutAMachineFileTheQueryFails()
    {
        Environment.SetEnvironmentVariable("STANDIN_MACHINE", null);

        // Collect is not enumerated here, so the throw must come from the Collect call itself.
        // DoNotWrapExceptions lets NotSupportedException arrive without being wrapped.
        Assert.Throws<NotSupportedException>(() => new VideoAdapterCollector(new StandInAgent()).Collect(ItemId.All, CancellationToken.None));
    }
}
