/*
 * Tests the melmelor library's name and error-code tables, its response proxy and its rule for
 * deciding a firmware update. Respond builds the unmanaged input a native driver would pass: a
 * block of pointers to ANSI strings that alternate key and value. It hands that block to a proxy
 * attached to a CapturingHandler, frees every allocation and returns the copied map. The facts
 * then check how special keys get typed values, how repeated and unknown names fold together, and
 * when a list of update files counts as newer than the reader's files.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using melmelor;
using Xunit;

namespace Tests
{
    public class MelmelorRulesTests
    {
        /// <summary>
        /// Keeps the last response map, copied so that the test holds its own dictionary after the
        /// callback returns.
        /// </summary>
        private class CapturingHandler : DeviceResponseHandler
        {
            public Dictionary<Parameter, object> Response;
            public void onProgress(ProgressMessage progressMessage, string additionalMsg) { }
            public void onResponse(Dictionary<Parameter, object> response)
            {
                Response = new Dictionary<Parameter, object>(response);
            }
        }

        // Feeds a key/value map to the response proxy the way the driver does: one array of ANSI strings.
        private static Dictionary<Parameter, object> Respond(params string[] keysAndValues)
        {
            RUAParameter.initialize();
            var handler = new CapturingHandler();
            var proxy = nativeDeviceResponseHandler.Attach(handler);
            IntPtr[] strings = new IntPtr[keysAndValues.Length];
            // One pointer slot per string: the ten strings of the first response fact need 10 *
            // IntPtr.Size bytes, which is 80 on a 64-bit process.
            IntPtr map = Marshal.AllocHGlobal(IntPtr.Size * strings.Length);
            try
            {
                for (int i = 0; i < strings.Length; i++)
                {
                    strings[i] = Marshal.StringToHGlobalAnsi(keysAndValues[i]);
                }
                Marshal.Copy(strings, 0, map, strings.Length);
                // The count passed is the number of strings, not pairs, so five key/value pairs
                // give 10.
                proxy.onNativeResponse(map, strings.Length);
            }
            finally
            {
                // Freeing in finally still releases each string and the pointer block if the proxy
                // throws; slots never filled hold IntPtr.Zero, which FreeHGlobal ignores.
                foreach (IntPtr s in strings)
                {
                    Marshal.FreeHGlobal(s);
                }
                Marshal.FreeHGlobal(map);
            }
            return handler.Response;
        }

        [Fact]
        public void RUAParameterMapsNamesBothWays()
        {
            RUAParameter.initialize();
            Assert.Equal("ResponseCode", RUAParameter.getStringFromParameter(Parameter.ResponseCode));
            Assert.Equal(Parameter.ResponseCode, RUAParameter.getParameterFromString("ResponseCode"));
            // The string name and the enum member differ in word order, so the table is not
            // derived from the enum names.
            Assert.Equal("MobileSDK_MSRContactless", RUAParameter.getStringFromParameter(Parameter.MobileSDKContactlessMSR));
            Assert.Equal(Parameter.MobileSDKContactlessMSR, RUAParameter.getParameterFromString("MobileSDK_MSRContactless"));
            // Lookup is case-sensitive: the lowercase name gives Parameter.Unknown.
            Assert.Equal(Parameter.Unknown, RUAParameter.getParameterFromString("responsecode"));
        }

        [Fact]
        public void RUAErrorCodesNameAnErrorWhoseNumberIsTakenAlready()
        {
            Assert.Equal("PIN_ENTRY_CANCELLED", RUAErrorCodes.getStringFromErrorDesc(melmelor.ErrorCode.PIN_ENTRY_CANCELLED));
            Assert.Equal(melmelor.ErrorCode.PIN_ENTRY_CANCELLED, RUAErrorCodes.getErrorDescFromString("PIN_ENTRY_CANCELLED"));
            // PIN_ENTRY_CANCELLED maps to 0x8e0b, but mapping 0x8e0b back gives a different error
            // that shares the number.
            Assert.Equal(0x8e0b, RUAErrorCodes.getCodeFromErrorDesc(melmelor.ErrorCode.PIN_ENTRY_CANCELLED));
            Assert.Equal(melmelor.ErrorCode.CommandCancelledUponReceiptOfACancelWaitCommand, RUAErrorCodes.getErrorDescFromCode(0x8e0b));
        }

        [Fact]
        public void ResponseMapTurnsSpecialKeysIntoTypedValues()
        {
            // The AID list holds semicolon-separated triples; the empty item between ";;" and the
            // one after the trailing ";" add no entries, leaving two ApplicationIdentifiers.
            var response = Respond(
                "ResponseCode", "Success",
                "ListOfApplicationIdentifiers", "A000000003,1010,VISA;;A000000004,1010,MC;",
                "IsDeviceCharging", "True",
                "CardInsertionStatus", "CardFullyInserted",
                "DeviceInfo", "{\"serial\":\"MOB-42\",\"battery\":87}");

            Assert.Equal("Success", response[Parameter.ResponseCode]);
            var aids = Assert.IsType<List<ApplicationIdentifier>>(response[Parameter.ListOfApplicationIdentifiers]);
            Assert.Equal(new[] { new ApplicationIdentifier("A000000003", "1010", "VISA"), new ApplicationIdentifier("A000000004", "1010", "MC") }, aids);
            // "True" comes back as the boolean true, not as a string.
            Assert.Equal(true, response[Parameter.IsDeviceCharging]);
            Assert.Equal(CardInsertionStatus.CardFullyInserted, response[Parameter.CardInsertionStatus]);
            Assert.Equal("{\"serial\":\"MOB-42\",\"battery\":87}", response[Parameter.DeviceInfo].ToString());
        }

        [Fact]
        public void ResponseMapKeepsTheFirstOfRepeatedPlainKeysAndFoldsUnknownNames()
        {
            // The second "Command" is dropped, and both unknown names fall under
            // Parameter.Unknown, which keeps the first value "x", so four pairs leave two entries.
            var response = Respond("Command", "EMVStartTransaction", "Command", "Other", "NoSuchKey", "x", "AlsoUnknown", "y");

            Assert.Equal("EMVStartTransaction", response[Parameter.Command]);
            Assert.Equal("x", response[Parameter.Unknown]);
            Assert.Equal(2, response.Count);
        }

        [Fact]
        public void ReaderVersionAndUpdateFilesComeFromJsonAndDecideAnUpdate()
        {
            // A null entry in user_file_version and an empty parameter_file_version array are both
            // accepted.
            ReaderVersionInfo reader = ReaderVersionInfo.getreaderVersionInfoFrmJson(
                "{\"hardware_type\":\"MOB\",\"boot_file_version\":{\"fileName\":\"boot.bin\",\"intdate\":5}," +
                "\"control_file_version\":{\"fileName\":\"ctrl.bin\",\"intdate\":7}," +
                "\"user_file_version\":[null,{\"fileName\":\"Font.V2.bin\",\"intdate\":3}],\"parameter_file_version\":[]}");
            List<FileVersionInfo> same = FileVersionInfo.getFileVersionInfoFrmJson(
                "[{\"fileName\":\"BOOT.uns\",\"intdate\":5,\"crc\":17},{\"fileName\":\"extra.uns\",\"intdate\":99}]");
            List<FileVersionInfo> newer = FileVersionInfo.getFileVersionInfoFrmJson("[{\"fileName\":\"font.v2.uns\",\"intdate\":4}]");
            List<FileVersionInfo> older = FileVersionInfo.getFileVersionInfoFrmJson("[{\"fileName\":\"ctrl.uns\",\"intdate\":6}]");

            Assert.Equal("MOB", reader.getHardwareType());
            Assert.Equal(17u, same[0].getCrc());
            // Names match without regard to case or extension: BOOT.uns matches boot.bin at the
            // same intdate 5, and extra.uns matches no file, so no update; font.v2.uns at 4 beats
            // Font.V2.bin at 3, ctrl.uns at 6 is older than 7, and an empty list needs no update.
            Assert.False(MelmeLor.isUpdateRequired(same, reader));
            Assert.True(MelmeLor.isUpdateRequired(newer, reader));
            Assert.False(MelmeLor.isUpdateRequired(older, reader));
            Assert.False(MelmeLor.isUpdateRequired(new List<FileVersionInfo>(), reader));
        }
    }
}
