/// <summary>
/// The method halves of DeviceSession2's field-only contexts: each Invoke passes its fields to the
/// matching event-sink call on the thread that runs it.
/// </summary>
internal sealed partial class DeviceSession2 {
    private sealed partial class ErrorContext {
        /// <summary>
        /// Runs on the thread StartErrorAsync starts. The sink is read when this runs, not when the
        /// thread is made, so a SetEventSink in between is seen.
        /// </summary>
        internal void Invoke() {
            Owner.GetEventSink().OnError(Error, Message);
        }
    }
    private sealed partial class OperationContext {
        /// <summary>
        /// StartOperationAsync starts this with OperationKind.Default after ProcessIncomingPacket
        /// handles a reply to command 122.
        /// </summary>
        internal void Invoke() {
            Owner.GetEventSink().OnWaitingForCard(Kind);
        }
    }
    private sealed partial class ReadOptionsContext {
        /// <summary>
        /// StartReadAsync reaches this with Options null.
        /// </summary>
        internal void Invoke() {
            Owner.GetEventSink().OnCheckCardResult(Request, Options);
        }
    }
    private sealed partial class ToggleOptionsContext {
        internal void Invoke() {
            Owner.GetEventSink().__n5349bc14ba191f29c679a80e(Flag, Options);
        }
    }
    private sealed partial class ToggleContext {
        /// <summary>
        /// ProcessIncomingPacket starts this with Flag true after a reply to command 126.
        /// </summary>
        internal void Invoke() {
            Owner.GetEventSink().OnCancelCheckCardResult(Flag);
        }
    }
    private sealed partial class CheckedContext {
        internal void Invoke() {
            Owner.GetEventSink().OnEncryptResult(Flag, Options);
        }
    }
    private sealed partial class RequestContext {
        /// <summary>
        /// Same sink method name as ToggleOptionsContext, but the key type and data field types
        /// pick a different overload.
        /// </summary>
        internal void Invoke() {
            Owner.GetEventSink().__n5349bc14ba191f29c679a80e(KeyType, Data);
        }
    }
}
