using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using melmelor;
using Xunit;

namespace Tests
{
    // melmelor and the driver keep one reader per process, so these tests run alone, one at a time.
    [CollectionDefinition("native", DisableParallelization = true)]
    public class NativeCollection { }

    // melmelor's jobs through its public API against the RUANative stand-in (stubs/RUANative).
    [Collection("native")]
    public class NativeReaderTests
    {
        private const int Wait = 10000;
        private static Device usbReader;

        private class Handler : DeviceResponseHandler
        {
            public readonly TaskCompletionSource<Dictionary<Parameter, object>> Done = new TaskCompletionSource<Dictionary<Parameter, object>>();
            public readonly List<ProgressMessage> Progress = new List<ProgressMessage>();
            public void onProgress(ProgressMessage progressMessage, string additionalMsg) { lock (Progress) Progress.Add(progressMessage); }
            public void onResponse(Dictionary<Parameter, object> response) { Done.TrySetResult(new Dictionary<Parameter, object>(response)); }
            public Dictionary<Parameter, object> Result
            {
                get { Assert.True(Done.Task.Wait(Wait), "no response"); return Done.Task.Result; }
            }
        }

        private class Listener : SearchListener, DeviceStatusHandler
        {
            public readonly List<Device> Devices = new List<Device>();
            public readonly TaskCompletionSource<bool> Complete = new TaskCompletionSource<bool>();
            public readonly TaskCompletionSource<bool> Connected = new TaskCompletionSource<bool>();
            public readonly TaskCompletionSource<bool> Disconnected = new TaskCompletionSource<bool>();
            public readonly TaskCompletionSource<string> Error = new TaskCompletionSource<string>();
            public void onDeviceDiscovered(Device devObj) { lock (Devices) Devices.Add(devObj); }
            public void onDiscoveryComplete() { Complete.TrySetResult(true); }
            public void onConnected() { Connected.TrySetResult(true); }
            public void onDisconnected() { Disconnected.TrySetResult(true); }
            public void onError(string errorMessage) { Error.TrySetResult(errorMessage); }
        }

        private static Dictionary<Parameter, object> Run(Action<DeviceResponseHandler> job)
        {
            var handler = new Handler();
            job(handler);
            return handler.Result;
        }

        private static void AssertSuccess(Dictionary<Parameter, object> response, string command)
        {
            Assert.Equal(command, response[Parameter.Command]);
            Assert.Equal("Success", response[Parameter.ResponseCode]);
        }

        private static List<Device> Search(DeviceManager manager, List<CommunicationType> types)
        {
            var listener = new Listener();
            if (types == null) manager.searchDevices(listener);
            else manager.searchDevices(types, listener);
            Assert.True(listener.Complete.Task.Wait(Wait), "no discovery end");
            return listener.Devices;
        }

        // Connects the USB reader the way a program does: search, initialize, wait for onConnected.
        private static DeviceManager Connect()
        {
            var manager = MelmeLor.getDeviceManager(DeviceType.MOBY3000);
            usbReader = Search(manager, new List<CommunicationType> { CommunicationType.Usb }).Single();
            var listener = new Listener();
            manager.registerDeviceStatusHandler(listener);
            manager.InitializeDevice(usbReader, null, false);
            Assert.True(listener.Connected.Task.Wait(Wait), "not connected");
            manager.unRegisterDeviceStatusHandler(listener);
            return manager;
        }

        [Fact]
        public void DiscoveryFindsReadersAndConnectDisconnectFollowTheReader()
        {
            var manager = MelmeLor.getDeviceManager(DeviceType.MOBY3000);
            var all = Search(manager, null);
            Assert.Equal(new[] { CommunicationType.Usb, CommunicationType.Bluetooth }, all.Select(d => d.getCommunicationType()).ToArray());
            Assert.All(all, d => Assert.StartsWith("MOB", d.getDeviceName()));

            Connect();
            Assert.Equal(DeviceStatus.OPEN_DEVICE_SUCCESS, manager.isReady());
            var listener = new Listener();
            manager.registerDeviceStatusHandler(listener);
            bool told = false;
            manager.disconnectDevice(usbReader, () => told = true);
            manager.unRegisterDeviceStatusHandler(listener);
            Assert.True(told && listener.Disconnected.Task.IsCompleted);
            Assert.Equal(DeviceStatus.OPEN_DEVICE_FAILED, manager.isReady());
        }
    }
}
