/*
 * Gives native device search one wrapper per managed SearchListener, shared through a static
 * ReferenceKeeper. Attach returns the same wrapper until the listener has been detached as many
 * times as it was attached. The wrapper's two delegate properties point at its handlers, which
 * turn each discovery into a Device and report completion.
 */
namespace melmelor
{
    using System.Collections.Concurrent;
    using System.Diagnostics.CodeAnalysis;

    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public class nativeSearchListener
    {
        static public nativeSearchListener Attach(SearchListener searchListener)
        {            
            return _ReferenceKeeper.Attach(searchListener, (_searchListener) => new nativeSearchListener(_searchListener));
        }

        static public void Detach(SearchListener searchListener)
        {
            _ReferenceKeeper.Detach(searchListener);
        }

        static private ReferenceKeeper<SearchListener, nativeSearchListener>
            _ReferenceKeeper = new ReferenceKeeper<SearchListener, nativeSearchListener>();

        private SearchListener srchListener;

        public nativeSearchListener(SearchListener devSrchListener)
        {
            srchListener = devSrchListener;
            this.delDeviceDiscovered = onNativeDeviceDiscovered;
            this.delDiscComplete = onNativeDiscoveryComplete;
        }

        public void onNativeDeviceDiscovered(string deviceName, string deviceIdentifier, CommunicationType commType)
        {
            Device devName = new Device(deviceName, deviceIdentifier, commType);
            srchListener.onDeviceDiscovered(devName);
        }

        /// <summary>
        /// Releases one reference after notifying the listener, so a listener attached twice stays
        /// mapped after one completed search.
        /// </summary>
        public void onNativeDiscoveryComplete()
        {
            srchListener.onDiscoveryComplete();
            Detach(this.srchListener);
        }

        public DeviceManager.DeviceDiscoveredCallbackDel delDeviceDiscovered { get; private set; }

        public DeviceManager.DiscCompleteCallbackDel delDiscComplete { get; private set; }
    }
}
