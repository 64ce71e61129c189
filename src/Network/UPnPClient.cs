/*
 * Finds a UPnP router through the NAT library, records its external IP and creates UDP port
 * mappings on request. Start launches discovery plus a 10-second watchdog that marks discovery
 * complete but unsuccessful if no router has answered. Dequeue adds a mapping and remembers it in
 * MappingList, Return deletes one by private port, and DeviceFound re-creates every remembered
 * mapping whenever a router is found. The semaphore serialises these three, so the device and the
 * list do not change under each other; EndUPNP deletes mappings without taking it.
 */
using ValdeTec.Mono.Nat;
using ValdeTec.Tools;
using System.Net.NetworkInformation;

namespace ValdeTec.Network;

public class UPnPClient
{
    private static List<Mapping> MappingList = new List<Mapping>();
    /// <summary>
    /// With a count of 1, the semaphore acts as an async mutex shared by Dequeue, Return and
    /// DeviceFound.
    /// </summary>
    static readonly SemaphoreSlim locker = new SemaphoreSlim(1, 1);
    /// <summary>
    /// Cleanup of old "valdetec" mappings runs only for the first router found after start.
    /// </summary>
    static bool isFirst = true;
    public static INatDevice device;
    public static string publicIp { get; private set; }
    public static string desc { get; private set; }
    public static bool isComple { get; private set; }
    public static bool isSuccess { get; private set; }

    public static void Start()
    {
        Task.Run(() =>
        {
            try
            {
                desc = "valdetec";
                NatUtility.DeviceFound += DeviceFound;
                NatUtility.StartDiscovery(NatProtocol.Upnp);
                // Every 500 seconds discovery restarts, so a replaced or rebooted router raises
                // DeviceFound again. The restart call passes no protocol argument.
                while (true)
                {
                    Thread.Sleep(500000);
                    NatUtility.StopDiscovery();
                    NatUtility.StartDiscovery();
                }
            }
            catch (Exception ex)
            {
                FlashLogger.Error("DeviceFound  fail " + ex.Message, ex);
            }

        });

        Task.Run(() =>
        {
            // If no DeviceFound has finished within 10 seconds, isComple is set with isSuccess
            // false. Dequeue then still returns null while device is null, and a later DeviceFound
            // can still set both flags to true.
            Thread.Sleep(10000);
            if (!isComple)
            {
                isSuccess = false;
                isComple = true;
                FlashLogger.Error("UpnpDeviceFound no found");
            }
        });
    }



    public static async Task<UPNPModel> Dequeue()
    {
        await locker.WaitAsync();
        try
        {

            // Null means no mapping was made: no router is known yet, discovery is unfinished, or
            // any step below threw.
            if (device == null || !isComple)
                return null;
            // The two ports are picked independently. For example, private 50123 and public 50987
            // map router UDP 50987 to this host's 50123.
            var privatePort = PortHelper.GetUnUsePort();
            var publicPort = PortHelper.GetUnUsePort();
            Mapping mapping = new Mapping(Protocol.Udp, privatePort, publicPort, 0, desc);
            await device.CreatePortMapAsync(mapping);
            // The mapping is read back only to log what the router reports.
            var m = await device.GetSpecificMappingAsync(Protocol.Udp, mapping.PublicPort);
            FlashLogger.Info($"Specific Mapping: protocol={m.Protocol}, public={m.PublicPort}, private={m.PrivatePort},description={mapping.Description} publicip={publicIp}");
            // It is stored so DeviceFound can restore it on a newly found router, and so Return
            // and EndUPNP can delete it.
            MappingList.Add(mapping);
            return new UPNPModel
            {
                publicIp = publicIp,
                privatePort = privatePort,
                publicPort = publicPort,
                IsSuccess = true
            };
        }
        catch (Exception ex)
        {
            FlashLogger.Error(ex.Message, ex);
            return null;
        }
        finally { locker.Release(); }
    }

    public static async Task Return(int localport)
    {
        await locker.WaitAsync();
        try
        {
            // Lookup is by private port, and only the first match is handled. If the router delete
            // throws, control jumps to catch before Remove, so the entry stays listed and is
            // re-created on the next DeviceFound.
            var mapp = MappingList.FirstOrDefault(x => x.PrivatePort == localport);
            if (mapp != null)
                await device?.DeletePortMapAsync(mapp);
            MappingList.Remove(mapp);
        }
        catch (Exception ex)
        {
            FlashLogger.Error(ex.Message, ex);
        }
        finally { locker.Release(); }
    }

    /// <summary>
    /// This is an async void event handler; every failure inside is caught, and it waits on the
    /// semaphore for any running Dequeue or Return.
    /// </summary>
    private static async void DeviceFound(object sender, DeviceEventArgs args)
    {
        await locker.WaitAsync();
        try
        {
            device = args.Device;
            // publicIp is stored once per found router and copied into each UPNPModel that Dequeue
            // returns.
            publicIp = (await device.GetExternalIPAsync()).ToString();
            //历史创建的映射，是下一次上线时才统一回收
            if (isFirst)
            {
                // The flag is cleared before the cleanup runs, so even if listing or deleting
                // fails, cleanup is not attempted again.
                isFirst = false;
                var Mappings = await device.GetAllMappingsAsync();
                foreach (var mapping in Mappings)
                {
                    // Matches the literal "valdetec", the same text Start assigns to desc, so only
                    // mappings carrying this description are removed.
                    if (mapping.Description == "valdetec")
                        await device.DeletePortMapAsync(mapping);
                }
            }
            // Each failure is ignored individually, so one rejected mapping neither stops the rest
            // nor marks discovery as failed.
            foreach (var mapping in MappingList)
            {
                try
                {
                    await device.CreatePortMapAsync(mapping);
                }
                catch (Exception) { }
            }
            isComple = true;
            isSuccess = true;
        }
        catch (Exception ex)
        {
            // A failure here still marks discovery complete, and device keeps the value assigned
            // above.
            isSuccess = false;
            isComple = true;
            FlashLogger.Error("DeviceFound fail " + ex.Message, ex);
        }
        finally { locker.Release(); }

    }

    public static async Task EndUPNP()
    {
        try
        {
            // Each delete failure is skipped, and MappingList is left unchanged afterwards.
            if (device != null && MappingList.Count > 0)
            {
                foreach (var mapping in MappingList)
                {
                    try
                    {
                        await device?.DeletePortMapAsync(mapping);
                        Console.WriteLine("Deleting Mapping: protocol={0}, public={1}, private={2}", mapping.Protocol, mapping.PublicPort, mapping.PrivatePort);
                    }
                    catch (Exception) { }
                }
            }
        }
        catch (Exception ex)
        {
            FlashLogger.Error(ex.Message, ex);
        }
    }

    /// <summary>
    /// Dequeue only builds this with IsSuccess true; failures return null instead.
    /// </summary>
    public class UPNPModel
    {
        public int privatePort { get; set; }
        public int publicPort { get; set; }
        public string publicIp { get; set; }
        public bool IsSuccess { get; set; }
    }
}
