namespace Lorbetix.BBDevice.ClassicDesktop
{
    /// <summary>
    /// this class handles data received while no specific command is active and passes it to the session.
    /// </summary>
    internal sealed class EmptyResponseHandler : IPortWriter
    {
        private AudioSink _sink;
        private SessionManager _session;
        private readonly bool _debug = false;

        internal EmptyResponseHandler(AudioSink sink, SessionManager session)
        {
            _sink = sink;
            _session = session;
        }

        internal void Log(string _function)
        {
        }

        internal override void OnReceive(byte[] parsedData)
        {
            Log(StringTable.fns(-1170959052) + TlvCodec2.BytesToHex(parsedData));
            _session.DeliverBytes(parsedData);
        }

        internal override void OnReceive()
        {
        }

        internal override int Release()
        {
            return 0;
        }
    }

}
