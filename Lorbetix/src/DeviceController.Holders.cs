/// <summary>
/// The method halves of DeviceController's field-only holders: each Run passes its fields to the
/// matching listener call on the thread that runs it.
/// </summary>
internal sealed partial class DeviceController
{
    private sealed partial class ConnectArgs
    {
        internal void Run()
        {
            owner.GetCardReader().OnSlotResult(slot, value);
        }
    }

    private sealed partial class ReadyHolder
    {
        internal void Run()
        {
            owner.GetCardReader().OnUploadResult(flag);
        }
    }

    private sealed partial class ClosedHolder
    {
        internal void Run()
        {
            owner.GetCardReader().OnPlayResult(flag);
        }
    }

    private sealed partial class StatusHolder
    {
        internal void Run()
        {
            owner.GetCardReader().OnSuperCapkResult(flag, text);
        }
    }

    private sealed partial class EventDataHolder
    {
        internal void Run()
        {
            owner.GetCardReader().OnEventData(eventData);
        }
    }

    private sealed partial class EventHolder
    {
        internal void Run()
        {
            owner.GetCardReader().OnConfigRecord(record);
        }
    }

    private sealed partial class KeyInfoHolder
    {
        internal void Run()
        {
            owner.GetCardReader().OnKeyInfo(keyInfo);
        }
    }
}
