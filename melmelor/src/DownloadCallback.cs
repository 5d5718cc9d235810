/*
 * Wraps an optional IDownloadCallback and forwards download progress, error and completion events
 * to it when one was given. The events can arrive through the interface methods or through the
 * three DeviceManager delegate fields. On completion it can also tell every registered native
 * device status handler that the device disconnected; a constructor flag that defaults to true
 * controls this.
 */
using System.Linq;

namespace melmelor
{
    public class DownloadCallback : IDownloadCallback
    {
        IDownloadCallback downloadCallback;
        public DeviceManager.onDownloadProgressCallbackDel onDownloadProgressCallbackDel;
        public DeviceManager.onDownloadErrorCallbackDel onDownloadErrorCallbackDel;
        public DeviceManager.onDownloadCompleteCallbackDel onDownloadCompleteCallbackDel;
        bool disonnectedOnFinished = true;

        public DownloadCallback(IDownloadCallback callback, bool disonnectedOnFinished = true)
        {
            // A null callback leaves the field null, so each forwarding method below skips the
            // call and does nothing else except the disconnect step.
            if (callback != null)
            {
                downloadCallback = callback;
            }
            // Each delegate is bound to this instance's own method, so invoking a delegate takes
            // the same path as calling the method, including the disconnect step on completion.
            onDownloadProgressCallbackDel = onDownloadProgress;
            onDownloadErrorCallbackDel = onDownloadError;
            onDownloadCompleteCallbackDel = onDownloadComplete;
            this.disonnectedOnFinished = disonnectedOnFinished;
        }

        public void onDownloadProgress(int current, int total)
        {
            if (downloadCallback != null)
            {
                downloadCallback.onDownloadProgress(current, total);
            }
        }

        public void onDownloadError(int err)
        {
            if (downloadCallback != null)
            {
                downloadCallback.onDownloadError(err);
            }
        }

        public void onDownloadComplete()
        {
            if (downloadCallback != null)
            {
                downloadCallback.onDownloadComplete();
            }
            // Runs after the wrapped callback has been told of completion, so that listener hears
            // of completion before the disconnect notifications go out.
            if (disonnectedOnFinished)
            {
                foreach (nativeDeviceStatusHandler value in DeviceManager.getNativeDevicestatusHandlerList().ToList()) //takes a copy of all listeners, so the list can be modified during the foreach-cycle
                {
                    value.onNativeDisconnected();
                }
            }
        }
    }
}
