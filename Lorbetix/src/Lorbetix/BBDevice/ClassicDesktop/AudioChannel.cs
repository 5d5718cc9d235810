/*
 * Implements the AudioChannelType callbacks by passing each call's arguments unchanged to the
 * matching asynchronous method on the BBDeviceController given at construction.
 */
using System.Collections.Generic;
namespace Lorbetix.BBDevice.ClassicDesktop
{
    /// <summary>
    /// this class forwards the channel callbacks to the controller
    /// </summary>
    internal sealed class AudioChannel : AudioChannelType
    {
        /// <summary>
        /// Set once by the constructor; both callbacks go through it.
        /// </summary>
        internal BBDeviceController controller;
        internal AudioChannel(BBDeviceController bdc)
        {
            this.controller = bdc;
        }
        void AudioChannelType.prepareOnlineProcessReturned(bool ab, string a2)
        {
            controller.InvokeInternalFunction1Async(ab, a2);
        }

        void AudioChannelType.displayOnlinePin(Dictionary<string, string> ns)
        {
            controller.NotifyInternalFunction2Async(ns);
        }
    }
}
