/// <summary>
/// The facade's command state: which command is under way, at which step, and whether it keeps
/// the device busy.
/// </summary>
internal sealed class DeviceState
{
    internal enum DeviceCommand
    {
        NONE,
        CHECK_CARD,
        GET_DEVICE_INFO,
        RESET_DEVICE,
        SEND_CUSTOM_MODE,
        SEND_CUSTOM_MODE_SYNC,
        SEND_DATA,
        UPDATE_CAPK,
        UPDATE_TERMINAL_SETTING,
        FUNCTION_CALL_TRANSACTION_EMV,
        FUNCTION_GET_DEVICE_INFO,
        FUNCTION_GET_TERMINAL_SETTING,
        FUNCTION_RESET_KSN,
        FUNCTION_RESET_PIN,
        FUNCTION_SET_ENABLE_AID_SETTING,
        FUNCTION_SET_ENABLE_PIN,
        FUNCTION_START_EMV_WITH_CHECK_CARD,
        U_FIND_CAPK_LOCATION_FOR_SUPPORTED_CAPK,
        U_GET_CAPK_DETAIL,
        U_GET_CAPK_LIST,
        U_READ_AID,
        U_RESET_DEVICE,
        U_UPDATE_CAPK,
        U_UPDATE_TERMINAL_SETTING,
        U_UPDATE_TERMINAL_SETTINGS,
        UpdateDisplayString
    }

    // NONE means no command is under way, so the device is not busy.
    private DeviceCommand command = DeviceCommand.NONE;
    private int step;
    // The values stored with the command, in the order the caller gave them.
    private object[] values = new object[0];

    /// <summary>
    /// Starts a command: it becomes the current one, at the given step, with the given values.
    /// From here on the device counts as busy until the state is reset.
    /// </summary>
    internal void SetCommand(DeviceCommand command, int step = 0, params object[] values)
    {
        this.command = command;
        this.step = step;
        this.values = values;
    }

    internal void SetBusyCommand(DeviceCommand command, int step = 0, params object[] values)
    {
        SetCommand(command, step, values);
    }

    internal void setStatus(DeviceCommand command, int step = 0, params object[] values)
    {
        SetCommand(command, step, values);
    }

    /// <summary>
    /// Moves the command under way to another command or step. The stored values are kept.
    /// </summary>
    internal void ChangeState(DeviceCommand command, int step)
    {
        this.command = command;
        this.step = step;
    }

    internal void MoveTo(DeviceCommand command, int step)
    {
        ChangeState(command, step);
    }

    /// <summary>
    /// Moves the current command to the given step.
    /// </summary>
    internal void SetStep(int step)
    {
        ChangeState(command, step);
    }

    /// <summary>
    /// Ends the command under way: the state goes back to idle and the stored values are dropped.
    /// </summary>
    internal void Reset()
    {
        command = DeviceCommand.NONE;
        step = 0;
        values = new object[0];
    }

    internal void ChangeState()
    {
        Reset();
    }

    internal void Clear()
    {
        Reset();
    }

    internal DeviceCommand GetCommand()
    {
        return command;
    }

    internal DeviceCommand GetCurrentCommand()
    {
        return GetCommand();
    }

    internal int GetStep()
    {
        return step;
    }

    internal int GetCurrentStep()
    {
        return GetStep();
    }

    internal bool IsBusy()
    {
        return command != DeviceCommand.NONE;
    }

    internal bool checkIsBusy()
    {
        return IsBusy();
    }

    /// <summary>
    /// The log name of the current command, as used in the busy message.
    /// </summary>
    internal string GetCommandName()
    {
        return command.ToString();
    }

    internal string GetBusyCommandName()
    {
        return GetCommandName();
    }

    internal string GetStateName()
    {
        return GetCommandName();
    }

    internal string getFunctionName()
    {
        return GetCommandName();
    }

    private object GetValue(int index)
    {
        return index < values.Length ? values[index] : null;
    }

    /// <summary>
    /// The first value stored with the command: the data it sends, the tag hex of a setting read,
    /// the app index of an AID read.
    /// </summary>
    internal string GetCommandData()
    {
        return GetValue(0) as string;
    }

    internal string GetData()
    {
        return GetCommandData();
    }

    internal string GetTagHex()
    {
        return GetCommandData();
    }

    internal string CurrentValue
    {
        get { return GetCommandData(); }
    }

    /// <summary>
    /// The second value stored with the command, the parameter that goes out with its data.
    /// </summary>
    internal string GetCommandParameter()
    {
        return GetValue(1) as string;
    }

    internal string GetParameter()
    {
        return GetCommandParameter();
    }

    /// <summary>
    /// The keys a device-info request asked for, stored as its first value.
    /// </summary>
    internal System.Collections.Generic.List<string> GetRequestedKeys()
    {
        return GetValue(0) as System.Collections.Generic.List<string>;
    }

    /// <summary>
    /// The part of data from start on, at most length units long. Lengths and offsets that come
    /// from the FieldKeys holder are text and are read as numbers here.
    /// </summary>
    internal static string Slice(string data, int start, string length)
    {
        return data.Substring(start, System.Math.Min(IntegerParser.ParseInt(length), data.Length - start));
    }

    internal static string Slice(string data, string start)
    {
        return data.Substring(IntegerParser.ParseInt(start));
    }

    /// <summary>
    /// The number of chunks of chunkSize units that data is sent in; the last one may be shorter.
    /// </summary>
    internal static int GetChunkCount(string data, string chunkSize)
    {
        int size = IntegerParser.ParseInt(chunkSize);
        return (data.Length + size - 1) / size;
    }

    /// <summary>
    /// Chunk number index of data, cut in chunks of chunkSize units.
    /// </summary>
    internal static string GetChunk(string data, int index, string chunkSize)
    {
        return Slice(data, index * IntegerParser.ParseInt(chunkSize), chunkSize);
    }
}
