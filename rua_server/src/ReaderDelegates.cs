/*
 * Declares callback signatures for received card data and USB connections.
 */
using System.Net.Sockets;
using System.Management;

namespace rua_server {
    public delegate void OnGotCardDataDelegate(string cardData);
    public delegate void OnUsbConnectedDelegate(string deviceInfo);
}
