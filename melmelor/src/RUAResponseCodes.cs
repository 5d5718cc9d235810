using System;

namespace melmelor
{
    /// <summary>
    /// Maps the ResponseCode text of a native response ("Success", "Suspended", "Error") to the enum.
    /// Text that names no member counts as Error.
    /// </summary>
    public static class RUAResponseCodes
    {
        public static ResponseCode getResponseCodeFromString(string code)
        {
            ResponseCode result;
            if (code != null && Enum.TryParse(code, out result) && Enum.IsDefined(typeof(ResponseCode), result))
            {
                return result;
            }
            return ResponseCode.Error;
        }
    }
}
