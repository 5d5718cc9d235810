/*
 * Holds constant file names for the native RUANative library, for 32-bit and 64-bit release and
 * debug builds, and selects the release names as the active pair.
 */
namespace melmelor
{
        public static class RUANative
        {
            #region DLL DECLARATION

            // Release
            public const string RUANATIVE_RELEASE_X64_DLL = "RUANative_x64.dll";
            public const string RUANATIVE_RELEASE_X32_DLL = "RUANative_x32.dll";

            // Debug      
            public const string RUANATIVE_DEBUG_X32_DLL = "RUANativeD_x32.dll";
            public const string RUANATIVE_DEBUG_X64_DLL = "RUANativeD_x64.dll";

            /// <summary>
            /// Both active names point at release builds, so using the debug library means changing
            /// these two constants.
            /// </summary>
            public const string RUANATIVE_X64_DLL = RUANATIVE_RELEASE_X64_DLL;
            public const string RUANATIVE_X32_DLL = RUANATIVE_RELEASE_X32_DLL;
         
            #endregion


        }
}
