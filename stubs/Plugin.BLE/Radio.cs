// Stand-in for Plugin.BLE's radio (no Bluetooth hardware here): an in-memory radio. The host or a
// test brings simulated peripherals in range with SimulatedRadio.BringInRange; each peripheral
// carries its advertisement records and GATT services, whose read values and notification packets
// are plain byte arrays given by the caller. While a scan runs, every in-range peripheral that
// advertises one of the requested service UUIDs raises DeviceDiscovered once; a scan window lasts
// ScanTimeout milliseconds or until it is stopped. Loggers.cs makes loggers described in a file
// into such peripherals.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Exceptions;
using Plugin.BLE.Simulation;

namespace Plugin.BLE
{
    /// <summary>
    /// The code simulates a Bluetooth LE radio in memory. CrossBluetoothLE.Current hands out a
    /// single RadioLE, whose RadioAdapter keeps the in-range peripherals, the current scan and the
    /// open connections under one lock. Sightings go to the synchronization context that started
    /// the scan, or to the thread pool when there is none. Device, service and characteristic
    /// handles wrap the simulated objects, and each GATT call first checks the device's open link.
    /// Disconnecting a device or taking it out of range cancels that link, which also ends any
    /// notification stream still being sent.
    /// </summary>
    public static class CrossBluetoothLE
    {
        public static IBluetoothLE Current => SimulatedRadio.Radio;
    }
}

namespace Plugin.BLE.Simulation
{
    /// <summary>The host's side of the radio: which peripherals are in range.</summary>
    public static class SimulatedRadio
    {
        internal static readonly RadioLE Radio = new RadioLE();

        public static void BringInRange(SimulatedPeripheral peripheral) => Radio.RadioAdapter.BringInRange(peripheral);

        /// <summary>The peripheral stops advertising; an open connection to it drops.</summary>
        public static void TakeOutOfRange(SimulatedPeripheral peripheral) => Radio.RadioAdapter.TakeOutOfRange(peripheral);

        public static IReadOnlyList<SimulatedPeripheral> InRange => Radio.RadioAdapter.InRange;
    }

    /// <summary>A logger as the radio sees it: its advertised name and records, and its GATT services in order.</summary>
    public sealed class SimulatedPeripheral
    {
        public SimulatedPeripheral(string name, IEnumerable<AdvertisementRecord> advertisementRecords)
        {
            Name = name;
            AdvertisementRecords = new List<AdvertisementRecord>(advertisementRecords ?? new AdvertisementRecord[0]);
        }

        public string Name { get; }
        /// <summary>How long a connection takes to open; a disconnect meanwhile cancels it.</summary>
        public TimeSpan ConnectTime { get; set; }
        /// <summary>Read at each sighting, so a change shows at the next scan.</summary>
        public List<AdvertisementRecord> AdvertisementRecords { get; }
        public List<SimulatedService> Services { get; } = new List<SimulatedService>();

        public SimulatedService AddService(Guid id)
        {
            var service = new SimulatedService(id);
            Services.Add(service);
            return service;
        }

        /// <summary>Service UUIDs named by the complete 16-bit UUID lists (the only kind a logger advertises).</summary>
        internal IEnumerable<Guid> AdvertisedServices()
        {
            foreach (var record in AdvertisementRecords.ToList())
            {
                var d = record.Data;
                if (record.Type == AdvertisementRecordType.UuidsComplete16Bit)
                    for (int i = 0; i + 1 < d.Length; i += 2)
                        yield return FromShort(d[i] | d[i + 1] << 8);
            }
        }

        static Guid FromShort(int uuid16) => new Guid($"0000{uuid16:x4}-0000-1000-8000-00805f9b34fb");
    }

    public sealed class SimulatedService
    {
        public SimulatedService(Guid id) { Id = id; }

        public Guid Id { get; }
        public List<SimulatedCharacteristic> Characteristics { get; } = new List<SimulatedCharacteristic>();

        public SimulatedCharacteristic AddCharacteristic(Guid id, byte[] value = null)
        {
            var characteristic = new SimulatedCharacteristic(id) { Value = value };
            Characteristics.Add(characteristic);
            return characteristic;
        }
    }

    public sealed class SimulatedCharacteristic
    {
        public SimulatedCharacteristic(Guid id) { Id = id; }

        public Guid Id { get; }
        /// <summary>What a read returns (empty when null).</summary>
        public byte[] Value { get; set; }
        /// <summary>Packets sent, in order and from the first, to each client that starts updates.</summary>
        public List<byte[]> Notifications { get; } = new List<byte[]>();
        /// <summary>Pause before each packet of Notifications.</summary>
        public TimeSpan NotificationInterval { get; set; } = TimeSpan.FromMilliseconds(20);
    }

    internal sealed class RadioLE : IBluetoothLE
    {
        internal readonly RadioAdapter RadioAdapter = new RadioAdapter();

        /// <summary>Bluetooth is always on.</summary>
        public BluetoothState State => BluetoothState.On;
        public IAdapter Adapter => RadioAdapter;
        /// <summary>
        /// This stub drops every subscriber, so StateChanged is never raised, unlike Plugin.BLE,
        /// which raises it when the phone's Bluetooth state changes.
        /// </summary>
        public event EventHandler<BluetoothStateChangedArgs> StateChanged { add { } remove { } }
    }

    internal sealed class RadioAdapter : IAdapter
    {
        readonly object gate = new object();
        readonly List<SimulatedPeripheral> inRange = new List<SimulatedPeripheral>();
        readonly List<DeviceHandle> connected = new List<DeviceHandle>();
        readonly HashSet<SimulatedPeripheral> discovered = new HashSet<SimulatedPeripheral>();
        readonly Dictionary<DeviceHandle, CancellationTokenSource> connecting = new Dictionary<DeviceHandle, CancellationTokenSource>();
        Guid[] scanFilter;
        SynchronizationContext scanContext;
        TaskCompletionSource<bool> scan;
        CancellationTokenSource scanWindow;

        public int ScanTimeout { get; set; } = 10000;
        /// <summary>
        /// In this stub the scan mode is only stored and no scan reads it, unlike Plugin.BLE, which
        /// passes it to the Android scanner's settings.
        /// </summary>
        public ScanMode ScanMode { get; set; }
        public bool IsScanning { get { lock (gate) return scan != null; } }
        public event EventHandler<DeviceEventArgs> DeviceDiscovered;
        public event EventHandler<DeviceEventArgs> DeviceDisconnected;

        internal IReadOnlyList<SimulatedPeripheral> InRange { get { lock (gate) return inRange.ToList(); } }

        public Task StartScanningForDevicesAsync(Guid[] serviceUuids)
        {
            TaskCompletionSource<bool> window;
            List<SimulatedPeripheral> heard;
            lock (gate)
            {
                if (scan != null)
                    return scan.Task;
                window = scan = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                scanFilter = serviceUuids;
                // Sightings are reported on the thread that started the scan (Android reports
                // scan results on the main thread).
                scanContext = SynchronizationContext.Current;
                discovered.Clear();
                var timer = scanWindow = new CancellationTokenSource();
                Task.Delay(ScanTimeout, timer.Token).ContinueWith(t => EndScan(window), TaskContinuationOptions.OnlyOnRanToCompletion);
                heard = inRange.ToList();
            }
            foreach (var peripheral in heard)
                Sight(peripheral);
            return window.Task;
        }

        public Task StopScanningForDevicesAsync()
        {
            TaskCompletionSource<bool> window;
            lock (gate)
                window = scan;
            if (window != null)
                EndScan(window);
            return Task.CompletedTask;
        }

        public async Task ConnectToDeviceAsync(IDevice device)
        {
            var handle = device as DeviceHandle;
            var wait = handle?.Peripheral.ConnectTime ?? TimeSpan.Zero;
            if (wait > TimeSpan.Zero && Reachable(handle))
            {
                var pending = new CancellationTokenSource();
                lock (gate)
                    connecting[handle] = pending;
                try
                {
                    await Task.Delay(wait, pending.Token);
                }
                catch (TaskCanceledException)
                {
                    throw new DeviceConnectionException($"The connection to {device.Name} was cancelled.");
                }
                finally
                {
                    lock (gate)
                        connecting.Remove(handle);
                }
            }
            lock (gate)
            {
                if (!Reachable(handle))
                    throw new DeviceConnectionException($"Could not connect to {device?.Name}: it is not in range.");
                if (!connected.Contains(handle))
                {
                    handle.Open();
                    connected.Add(handle);
                }
            }
        }

        bool Reachable(DeviceHandle handle)
        {
            lock (gate)
                return handle != null && inRange.Contains(handle.Peripheral);
        }

        public Task DisconnectDeviceAsync(IDevice device)
        {
            var handle = device as DeviceHandle;
            bool wasConnected;
            lock (gate)
            {
                if (handle != null && connecting.TryGetValue(handle, out var pending))
                    pending.Cancel();
                wasConnected = handle != null && connected.Remove(handle);
            }
            if (wasConnected)
            {
                handle.Close();
                DeviceDisconnected?.Invoke(this, new DeviceEventArgs(handle));
            }
            return Task.CompletedTask;
        }

        internal void BringInRange(SimulatedPeripheral peripheral)
        {
            lock (gate)
            {
                if (inRange.Contains(peripheral))
                    return;
                inRange.Add(peripheral);
            }
            Sight(peripheral);
        }

        internal void TakeOutOfRange(SimulatedPeripheral peripheral)
        {
            List<DeviceHandle> lost;
            lock (gate)
            {
                inRange.Remove(peripheral);
                lost = connected.Where(h => h.Peripheral == peripheral).ToList();
                connected.RemoveAll(h => h.Peripheral == peripheral);
            }
            foreach (var handle in lost)
                handle.Close();
        }

        /// <summary>A peripheral heard during a scan is reported once per scan, through a fresh device handle.</summary>
        void Sight(SimulatedPeripheral peripheral)
        {
            TaskCompletionSource<bool> window;
            SynchronizationContext context;
            lock (gate)
            {
                window = scan;
                context = scanContext;
                if (window == null || discovered.Contains(peripheral))
                    return;
                if (scanFilter != null && scanFilter.Length > 0 && !peripheral.AdvertisedServices().Intersect(scanFilter).Any())
                    return;
                discovered.Add(peripheral);
            }
            var handle = new DeviceHandle(peripheral);
            SendOrPostCallback report = _ =>
            {
                // A sighting still in flight when its scan ends is not reported.
                if (!window.Task.IsCompleted)
                    DeviceDiscovered?.Invoke(this, new DeviceEventArgs(handle));
            };
            if (context != null)
                context.Post(report, null);
            else
                Task.Run(() => report(null));
        }

        void EndScan(TaskCompletionSource<bool> window)
        {
            lock (gate)
            {
                if (scan != window)
                    return;
                scan = null;
                scanWindow.Cancel();
            }
            window.TrySetResult(true);
        }
    }

    internal sealed class DeviceHandle : IDevice
    {
        internal readonly SimulatedPeripheral Peripheral;
        CancellationTokenSource link;
        List<IService> services;

        public DeviceHandle(SimulatedPeripheral peripheral)
        {
            Peripheral = peripheral;
            Name = peripheral.Name;
            AdvertisementRecords = peripheral.AdvertisementRecords.ToList();
        }

        public string Name { get; }
        public IList<AdvertisementRecord> AdvertisementRecords { get; }

        internal void Open() => link = new CancellationTokenSource();

        internal void Close()
        {
            var open = link;
            link = null;
            open?.Cancel();
        }

        /// <summary>GATT calls need an open connection.</summary>
        internal CancellationToken RequireLink()
        {
            var open = link;
            if (open == null)
                throw new InvalidOperationException($"{Name} is not connected.");
            return open.Token;
        }

        public Task<IReadOnlyList<IService>> GetServicesAsync()
        {
            RequireLink();
            var list = services ?? (services = Peripheral.Services.Select(s => (IService)new ServiceHandle(this, s)).ToList());
            return Task.FromResult<IReadOnlyList<IService>>(list);
        }

        /// <summary>Releases the handle's service objects; an open connection stays until DisconnectDeviceAsync.</summary>
        public void Dispose() => services = null;
    }

    internal sealed class ServiceHandle : IService
    {
        readonly DeviceHandle device;
        readonly SimulatedService source;
        List<ICharacteristic> characteristics;

        public ServiceHandle(DeviceHandle device, SimulatedService source)
        {
            this.device = device;
            this.source = source;
        }

        public Task<IReadOnlyList<ICharacteristic>> GetCharacteristicsAsync()
        {
            device.RequireLink();
            var list = characteristics ?? (characteristics = source.Characteristics.Select(c => (ICharacteristic)new CharacteristicHandle(device, c)).ToList());
            return Task.FromResult<IReadOnlyList<ICharacteristic>>(list);
        }
    }

    internal sealed class CharacteristicHandle : ICharacteristic
    {
        readonly object gate = new object();
        readonly DeviceHandle device;
        readonly SimulatedCharacteristic source;
        CancellationToken subscription = new CancellationToken(true);

        public CharacteristicHandle(DeviceHandle device, SimulatedCharacteristic source)
        {
            this.device = device;
            this.source = source;
        }

        public byte[] Value { get; private set; } = new byte[0];
        public event EventHandler<CharacteristicUpdatedEventArgs> ValueUpdated;

        public Task<byte[]> ReadAsync()
        {
            device.RequireLink();
            var value = (byte[])(source.Value ?? new byte[0]).Clone();
            Value = value;
            return Task.FromResult(value);
        }

        /// <summary>Subscribes to notifications; the peripheral then sends its Notifications packets on a background thread.</summary>
        public Task StartUpdatesAsync()
        {
            var link = device.RequireLink();
            lock (gate)
            {
                if (subscription == link)
                    return Task.CompletedTask;
                subscription = link;
            }
            var packets = source.Notifications.ToList();
            var interval = source.NotificationInterval;
            Task.Run(async () =>
            {
                foreach (var packet in packets)
                {
                    try
                    {
                        await Task.Delay(interval, link);
                    }
                    catch (TaskCanceledException)
                    {
                        return;
                    }
                    Deliver(packet, link);
                }
            });
            return Task.CompletedTask;
        }

        internal void Deliver(byte[] packet, CancellationToken link)
        {
            lock (gate)
            {
                if (link.IsCancellationRequested)
                    return;
                Value = (byte[])packet.Clone();
                ValueUpdated?.Invoke(this, new CharacteristicUpdatedEventArgs(this));
            }
        }
    }
}
