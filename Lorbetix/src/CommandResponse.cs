/// <summary>
/// The outcome of building one command field: a result code and the field text (the TLV, or the
/// error message).
/// Success and Failure are the names CardReaderController reads OK and ERROR under.
/// </summary>
internal sealed class CommandResponse
{
    internal enum ResultCode
    {
        NONE, OK, ERROR, Success = OK, Failure = ERROR
    }

    private ResultCode code;
    private string text;

    internal CommandResponse(ResultCode code, string text)
    {
        this.code = code;
        this.text = text;
    }

    internal ResultCode GetCode()
    {
        return code;
    }

    internal void SetCode(ResultCode code)
    {
        this.code = code;
    }

    internal void SetText(string text)
    {
        this.text = text;
    }

    internal string GetText()
    {
        return text;
    }
}
