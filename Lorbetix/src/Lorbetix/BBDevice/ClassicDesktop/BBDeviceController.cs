/*
 * Acts as a single shared controller that opens and closes links to a card device over Bluetooth,
 * USB or audio, and builds raw printer command bytes. One instance, made lazily in getInstance,
 * owns three transport objects: sessionManager and IccChannel are both built on the same
 * DeviceInfoProvider, while PlainChannel is a shared terminal instance, and relay objects are
 * wired into all three as callbacks. The phase in connectionMode and the link state in linkStatus
 * are static and drive every public call: a start method runs only from the None phase and
 * otherwise reports an error through reportErrorCommInternal. TryInitializeConnection later hands
 * the chosen Bluetooth or USB link, or audio, over to sessionManager and sets DirectMode, which in
 * turn decides how disconnectBT stops the link. The static helpers build image, barcode and
 * unicode command bytes and wrap TLV coding from AudioHost.
 */
using Lorbetix.ValsaVel.ClassicDesktop;
using System;
using System.Collections.Generic;
using BBDeviceControllerListener = Lorbetix.ValsaVel.ClassicDesktop.ValsaVelControllerListener;
using System.IO;
using System.Windows.Media.Imaging;
using LORBETIX_USB_HID;

namespace Lorbetix.BBDevice.ClassicDesktop
{
    public partial class BBDeviceController
    {
        /// <summary>
        /// The one controller, made on the first getInstance call while instanceLock is held and
        /// returned by every later call.
        /// </summary>
        private static BBDeviceController instance = null;
        /// <summary>
        /// Guards the check-and-create step in getInstance so two threads calling it at once still
        /// get the same object.
        /// </summary>
        private static readonly object instanceLock = new object();
        private static readonly object lockObject = new object();

        /// <summary>
        /// Receives device events. Each getInstance call replaces it, so the listener from the most
        /// recent call is the one in use. EnsureListenerSet throws when it is null.
        /// </summary>
        internal BBDeviceControllerListener ControllerListener;

        /// <summary>
        /// Backing field for the internalListener property. It is set with no null check.
        /// </summary>
        private InternalListener listener;

        /// <summary>
        /// Created in the constructor from DeviceInfoProvider. TryInitializeConnection hands it the
        /// Bluetooth port, the USB device or the audio start, and DisconnectInternal stops it when
        /// DirectMode is set.
        /// </summary>
        private AudioHost sessionManager;

        /// <summary>
        /// Taken from PaymentTerminal.GetInstance rather than constructed. It starts Bluetooth
        /// links and the USB path that leaves isDirectUsb false.
        /// </summary>
        private PaymentTerminal PlainChannel;

        /// <summary>
        /// Built on the same DeviceInfoProvider as sessionManager. It starts the USB path that sets
        /// isDirectUsb to true.
        /// </summary>
        private DeviceController IccChannel;

        /// <summary>
        /// Holds the port name given to ConnectWithPort. It is empty until the first Bluetooth
        /// start from the None phase.
        /// </summary>
        private string connectedPort;

        /// <summary>
        /// Static phase read through GetConnectionPhase. Every start and stop method branches on
        /// it, and only the None phase lets a new connection begin.
        /// </summary>
        private static LinkState connectionMode;

        /// <summary>
        /// Shared session state passed to both AudioHost.Create and DeviceController.Create.
        /// ResetState is called on it before each connection start.
        /// </summary>
        private DeviceSession DeviceInfoProvider;

        /// <summary>
        /// Cleared at the start of every Bluetooth or USB connection, so commands queued for an
        /// earlier link are dropped.
        /// </summary>
        internal CommandBuffer commandBuffer;

        /// <summary>
        /// Becomes true once TryInitializeConnection has handed the link to sessionManager, and
        /// that method does nothing while it stays true. For Bluetooth, DisconnectInternal uses it
        /// to choose between stopping sessionManager and stopping PlainChannel.
        /// </summary>
        internal static bool DirectMode = false;

        /// <summary>
        /// Set to true by SetStopFlags; nothing in this code sets it back to false.
        /// </summary>
        private static bool isAborted = false;

        /// <summary>
        /// Like isAborted, only SetStopFlags writes it, and only to true.
        /// </summary>
        private static bool isStopRequested = false;

        private static bool isPending = false;

        /// <summary>
        /// This and the following handler fields are created once in the constructor, each bound to
        /// this controller, and are registered on the transports again at each connection start.
        /// </summary>
        private static CallbackAdapter connectionEventHandler = null;

        private static ControllerForwarder bluetoothEventHandler = null;

        private static DeviceCallbackRelay2 audioRoute = null;

        private static ControllerAdapter statusEventHandler = null;

        private static DeviceEventRelay deviceEventHandler = null;

        private static AudioChannel audioChannel = null;

        /// <summary>
        /// Read by ValidateLinkState and the start and stop methods. Each start sets it to
        /// Connecting, which blocks a second start or a disconnect until it changes.
        /// </summary>
        private static ConnectionState2 linkStatus = ConnectionState2.None;

        /// <summary>
        /// True for the IccChannel USB path and false for the PlainChannel USB path.
        /// IsAudioOrDirectUsb counts a USB phase as connected only while it is true.
        /// </summary>
        private static bool isDirectUsb = true;
        /// <summary>
        /// Holds the device path given to StartUsbByPath, or empty after startUsb.
        /// TryInitializeConnection starts that exact device when it is non-empty and otherwise runs
        /// detection.
        /// </summary>
        private static string usbDescriptor = string.Empty;

        private static readonly int defaultTimeout = 1190; //Delay in Milliseconds

        /// <summary>
        /// Static but replaced with a new DeviceState each time the constructor runs, which
        /// getInstance limits to once.
        /// </summary>
        private static DeviceState deviceState = null;

        /// <summary>
        /// Private so that only getInstance can create the controller. The relay objects and
        /// DeviceInfoProvider must exist before the transports are built, because they are passed
        /// straight into the Create calls and the Set...Listener and Set...Callbacks calls below.
        /// </summary>
        private BBDeviceController()
        {
            Logger3.Trace(this);
            Logger3.Trace(StringTable.Get(-1170981860) + CommandNames.Separator + StringTable.Get(-1170981385), string.Empty, LogCategory.FUNCTION);
            // Each relay keeps a reference to this controller so that transport callbacks can
            // reach back into it.
            connectionEventHandler = new CallbackAdapter(this);
            bluetoothEventHandler = new ControllerForwarder(this);
            audioRoute = new DeviceCallbackRelay2(this);
            statusEventHandler = new ControllerAdapter(this);
            deviceEventHandler = new DeviceEventRelay(this);
            audioChannel = new AudioChannel(this);
            DeviceInfoProvider = new DeviceSession(this);
            // sessionManager and IccChannel are built on the same DeviceInfoProvider, so session
            // resets and mode checks made through it apply to both.
            sessionManager = AudioHost.Create(DeviceInfoProvider);
            sessionManager.SetDeviceCallbacks(connectionEventHandler);
            sessionManager.SetActive(false);
            sessionManager.SetCommandCallbacks(statusEventHandler);
            // PlainChannel comes from a shared factory instance, so its listeners are overwritten
            // here and again at each connection start.
            PlainChannel = PaymentTerminal.GetInstance();
            PlainChannel.SetListener(bluetoothEventHandler);
            PlainChannel.SetResultListener(deviceEventHandler);
            IccChannel = DeviceController.Create(DeviceInfoProvider);
            IccChannel.SetCardReader(audioRoute);
            IccChannel.SetDeviceListener(audioChannel);
            // deviceState is static, so building a second controller would replace the state for
            // every user.
            deviceState = new DeviceState();
            commandBuffer = new CommandBuffer();
            connectedPort = string.Empty;
        }

        private void ResetLastMessage(String a)
        { 
        }

        /// <summary>
        /// Get the instance of BBDevice.
        /// </summary>
        /// <param name="listener">A listener that listens to BBDevice events.</param>
        /// <returns>BBDevice</returns>
        public static BBDeviceController getInstance(BBDeviceControllerListener listener)
        {
            // Logs the call, including the listener passed in, before taking the lock.
            Logger3.Trace(StringTable.Get(-1170981860) + CommandNames.Separator + StringTable.Get(-1170984433), StringTable.Get(-1170984427) + listener, LogCategory.FUNCTION);
            // Creation and listener assignment happen under one lock, so a caller never sees a
            // half-built instance. A null listener is stored as given, and later public calls then
            // throw from EnsureListenerSet.
            lock (instanceLock)
            {
                if (instance == null)
                {
                    instance = new BBDeviceController();
                }
                instance.ControllerListener = listener;

                return instance;
            }
        }

        /// <summary>
        /// Add an InternalListener
        /// </summary>
        /// <param name="internalListener">Internal listener for SDK integration.</param>
        public InternalListener internalListener
        {
            // Plain field access with no validation and no locking.
            set { listener = value; }
            get { return listener; }
        }

        /// <summary>
        /// Hands an already chosen link over to sessionManager, at most once while DirectMode is
        /// false. When the phase is None, Ble or Serial, nothing matches, and DirectMode stays
        /// false, so a later call tries again.
        /// </summary>
        internal void TryInitializeConnection()
        {
            // Takes the same monitor as SetStopFlags, so the two never interleave.
            lock (this)
            {
                if (!DirectMode)
                {
                    // Connect bluetooth
                    if (GetConnectionPhase() == LinkState.Bluetooth)
                    {
                        // The Bluetooth link is reset before its port is attached to
                        // sessionManager, which then drives that port.
                        PlainChannel.GetBluetoothLink().Reset();
                        sessionManager.AttachPort(PlainChannel.GetBluetoothLink().GetPort());
                        DirectMode = true;
                    }
                    else if (GetConnectionPhase() == LinkState.Usb)
                    {
                        // PlainChannel's USB side is stopped before sessionManager opens the
                        // device. DirectMode is set before the start call in this branch, but
                        // after the attach in the Bluetooth branch.
                        PlainChannel.StopUsb();
                        DirectMode = true;
                        // A non-empty usbDescriptor, set by StartUsbByPath, makes sessionManager
                        // start that exact device path. An empty one, as left by startUsb, makes
                        // it run device detection instead.
                        if (!usbDescriptor.Equals(string.Empty))
                        {
                            sessionManager.StartUsbDevice(usbDescriptor);
                        }
                        else
                        {
                            sessionManager.DetectUsbDevice();
                        }
                    }
                    else if (GetConnectionPhase() == LinkState.Audio)
                    { // Audio
                        sessionManager.StartAudio();
                        DirectMode = true;
                    }
                }
            }
        }

        /// <summary>
        /// Never returns false: with no listener it throws NullReferenceException. Callers' checks
        /// of the form "if not EnsureListenerSet, return" therefore only leave by that exception.
        /// </summary>
        private bool EnsureListenerSet()
        {
            if (ControllerListener == null)
            {
                throw new NullReferenceException(StringTable.Get(-1170984410));
            }
            return true;
        }

        /// <summary>
        /// Writes the static phase field, so the value outlives any single call and is shared by
        /// every caller of the singleton.
        /// </summary>
        internal void SetConnectionPhase(LinkState connMode)
        {
            connectionMode = connMode;
        }

        internal LinkState GetConnectionPhase()
        {
            return connectionMode;
        }

        /// <summary>
        /// Writes the static link state that ValidateLinkState and the start and stop methods
        /// check.
        /// </summary>
        internal void SetLinkState(ConnectionState2 commMode)
        {
            linkStatus = commMode;
        }

        internal ConnectionState2 GetLinkState()
        {
            return linkStatus;
        }

        /// <summary>
        /// Get the connection mode when initializing BBDevice.
        /// </summary>
        /// <returns>The connection mode when initializing BBDevice</returns>
        public ConnectionMode getConnectionMode()
        {
            // Maps the internal phase onto the public enum. Both Bluetooth and Ble report
            // BLUETOOTH, and any phase value not listed falls back to NONE.
            ConnectionMode mode = ConnectionMode.NONE;
            LinkState connectionType = GetConnectionPhase();
            if (connectionType == LinkState.Audio)
            {
                mode = ConnectionMode.AUDIO;
            }
            else if (connectionType == LinkState.Bluetooth)
            {
                mode = ConnectionMode.BLUETOOTH;
            }
            else if (connectionType == LinkState.Ble)
            {
                mode = ConnectionMode.BLUETOOTH;
            }
            else if (connectionType == LinkState.None)
            {
                mode = ConnectionMode.NONE;
            }
            else if (connectionType == LinkState.Serial)
            {
                mode = ConnectionMode.SERIAL;
            }
            else if (connectionType == LinkState.Usb)
            {
                mode = ConnectionMode.USB;
            }
            else
            {
                mode = ConnectionMode.NONE;
            }

            return mode;
        }

        /// <summary>
        /// check if BT or USB is the connection mode
        /// </summary>
        /// <returns>Get a boolean to get if the bluetooth or USB mode is on.</returns>
        internal bool IsBluetoothOrUsbActive()
        {
            // Ble is not counted here, even though getConnectionMode reports it as BLUETOOTH.
            return GetConnectionPhase() == LinkState.Bluetooth ||
                GetConnectionPhase() == LinkState.Usb;
        }

        /// <summary>
        /// get BBDevice connected status for internal use
        /// </summary>
        /// <returns>Get a boolean to see if audio or direct USB mode is on.</returns>
        internal bool IsAudioOrDirectUsb()
        {
            // Audio always counts. USB counts only on the IccChannel path, where isDirectUsb is
            // true, so a startUsb that picked PlainChannel makes this return false.
            if (GetConnectionPhase() == LinkState.Audio)
            {
                return true;
            }
            else if (GetConnectionPhase() == LinkState.Usb)
            {
                if (isDirectUsb)
                    return true;
                else
                    return false;
            }
            return false;
        }

        /// <summary>
        /// Set the library to debug mode.
        /// </summary>
        /// <param name="isEnabled">LORBETIX DEBUG output</param>
        public static void setDebugLogEnabled(bool isEnabled)
        {
            // Logs the flag before changing the logger state.
            Logger3.Trace(isEnabled);
            Logger.SetLoggingEnabled(isEnabled);
        }

        /// <summary>
        /// Get the API version number for this library.
        /// </summary>
        /// <returns>Return the API version number.</returns>
        public static string getApiVersion()
        {
            // Builds the version string each time from the assembly metadata and logs it before
            // returning it.
            string apiVersion = BuildVersionString();
            Logger3.Trace(StringTable.Get(-1170981860) + CommandNames.Separator + StringTable.Get(-1170984369) + apiVersion);
            return apiVersion;
        }

        private static string BuildVersionString()
        {
            Version v = (((typeof(BBDeviceController)).Assembly).GetName()).Version;

            return v.Major.ToString() + StringTable.Get(-1170984362) + v.Minor.ToString() + StringTable.Get(-1170984362) + v.Build.ToString();
        }

        /// <summary>
        /// Decode the TLV (Tag-Length-Value) format string into a dictionary.
        /// </summary>
        /// <param name="tlv">A string to be decoded.</param>
        /// <returns>A output in dictionary format, with key as the tag, and value as the value.</returns>
        public static Dictionary<string, string> decodeTlv(string tlv)
        {
            // Logs the call, then leaves all parsing to AudioHost.DecodeTlv.
            Logger3.Trace(StringTable.Get(-1170981860) + CommandNames.Separator + StringTable.Get(-1170984338), string.Empty, LogCategory.FUNCTION);

            return AudioHost.DecodeTlv(tlv);
        }

        /// <summary>
        /// Encode a dictionary into TLV (Tag-Length-Value) format string.
        /// </summary>
        /// <param name="data">A dictionary to be encoded.</param>
        /// <returns>A string in TLV format, with each item encoded into a tag+length+value format. This string can be 
        ///sent to the LORBETIX device, or decoded by decodeTlv().</returns>
        public static string encodeTlv(Dictionary<string, string> data)
        {
            // Logs the call, then leaves all encoding to AudioHost.EncodeTlv.
            Logger3.Trace(StringTable.Get(-1170981860) + CommandNames.Separator + StringTable.Get(-1170984334), string.Empty, LogCategory.FUNCTION);

            return AudioHost.EncodeTlv(data);
        }

        /// <summary>
        /// Create the print command for the specified BitmapImage.
        /// </summary>
        /// <param name="bitmap">A <code>BitmapImage</code> to be encoded.</param>
        /// <param name="threshold">Brightness threshold (0 to 255); pixels at or above it are left blank.</param>
        /// <returns>A byte array used to write the BitmapImage to LORBETIX, or null if the image is wider than 384 pixels.</returns>
        public static byte[] getImageCommand(BitmapImage bitmap, int threshold)
        {
            // Builds two encodings of the image and returns the shorter one: per-row runs of blank
            // and printed pixels, or columns packed eight rows to a byte.
            Logger3.Trace(StringTable.Get(-1170981860) + CommandNames.Separator + StringTable.Get(-1170984291), StringTable.Get(-1170984281) + threshold, LogCategory.FUNCTION);
            // Only the width is limited; any height is accepted. An image exactly 384 pixels wide
            // is still encoded.
            if (bitmap.PixelWidth > 384)
            {
                return null;
            }
            int count = 0;
            int prevColor = 0;
            MemoryStream mstream = new MemoryStream();
            // Redrawing into Pbgra32 gives four bytes per pixel whatever the source format. The
            // bytes are stored as blue, green, red, alpha, with colour premultiplied by alpha, and
            // the average of the first three is the same whatever their order.
            WriteableBitmap img = new WriteableBitmap(bitmap.PixelWidth, bitmap.PixelHeight, bitmap.DpiX, bitmap.DpiY, System.Windows.Media.PixelFormats.Pbgra32, bitmap.Palette);
            // One 0-or-1 entry per pixel, row by row. The column-packed encoding below is built
            // from it.
            byte[] bits = new Byte[bitmap.PixelWidth * bitmap.PixelHeight];
            int stride = bitmap.PixelWidth * 4;
            byte[] pixels = new byte[bitmap.PixelHeight * stride];

            // The source pixels are copied with a four-byte stride and written into img at full
            // size.
            bitmap.CopyPixels(pixels, stride, 0);
            img.WritePixels(new System.Windows.Int32Rect(0, 0, bitmap.PixelWidth, bitmap.PixelHeight), pixels, stride, 0);

            // Rounds bits up to whole bytes: 32 bits per pixel gives 4.
            int bytesPerPixel = (img.Format.BitsPerPixel + 7) / 8;
            int wstride = img.PixelWidth * bytesPerPixel;
            byte[] pixelss = new byte[wstride * img.PixelHeight];
            img.CopyPixels(pixelss, wstride, 0);

            // Run-length pass. Each row begins with a table prefix and the width in two bytes, low
            // byte first (width 300 gives 0x2C, 0x01). Then come alternating run counts starting
            // with blank, and 0x0a ends the row. Example: a five-pixel row of blank, blank,
            // printed, printed, printed writes 2, then 3, then 0x0a.
            for (int i = 0; i < bits.Length; i++)
            {
                if ((i % bitmap.PixelWidth) == 0)
                {
                    //start of each row
                    byte[] lineStart = DataConverter.HexToBytes(StringTable.Get(-1170984245));
                    mstream.Write(lineStart, 0, lineStart.Length);

                    mstream.WriteByte((byte)(bitmap.PixelWidth & 0xff));
                    mstream.WriteByte((byte)((bitmap.PixelWidth >> 8) & 0xff));

                }

                int red = pixelss[i * 4];
                int green = pixelss[i * 4 + 1];
                int blue = pixelss[i * 4 + 2];
                int alpha = pixelss[i * 4 + 3];

                // A pixel is blank when alpha is below 50 or its integer channel average reaches
                // threshold. With threshold 128, an average of 200 is blank and an average of 100
                // prints.
                if (alpha < 50 || (red + green + blue) / 3 >= threshold)
                {
                    bits[i] = 0;
                    // Extends the current blank run. When the count passes 255, a 255 run and an
                    // empty printed run (0xff, 0) are written, and counting resumes at 1. So 300
                    // blank pixels come out as 0xff, 0 and then 45.
                    if (prevColor == 0)
                    {
                        count++;
                        if (count > 255)
                        {
                            mstream.WriteByte(0xff);
                            mstream.WriteByte(0);
                            count = count - 255;
                        }
                    }
                    else
                    {
                        // Closes the printed run that just ended. A printed pixel at the very
                        // start of a row therefore writes a count of 0 first, marking an empty
                        // leading blank run.
                        prevColor = 0;
                        mstream.WriteByte((byte)count);
                        count = 0;
                        count++;
                    }
                }
                else
                {
                    bits[i] = 1;
                    // Mirrors the blank branch for printed pixels, including the same split of
                    // runs longer than 255.
                    if (prevColor == 1)
                    {
                        count++;
                        if (count > 255)
                        {
                            mstream.WriteByte(0xff);
                            mstream.WriteByte(0);
                            count = count - 255;
                        }
                    }
                    else
                    {
                        prevColor = 1;
                        mstream.WriteByte((byte)count);
                        count = 0;
                        count++;
                    }
                }



                //End of row
                if ((i % bitmap.PixelWidth) == (bitmap.PixelWidth - 1))
                {
                    // Flushes the run still open at the row's last pixel and resets prevColor, so
                    // every row's first count is again a blank run.
                    if (count > 0)
                    {
                        mstream.WriteByte((byte)count);
                        count = 0;
                    }
                    prevColor = 0;
                    mstream.WriteByte(0x0a);

                }


            }

            byte[] cmdByPixel = mstream.ToArray();

            // Column-packed pass. Rows are grouped into bands of eight, and each column of a band
            // becomes one byte with the top row in the highest bit. A height of 20 gives
            // ceil(20/8) = 3 bands, and the last band uses only 4 rows, leaving its low bits 0.
            byte[] array2D = new byte[bitmap.PixelWidth * (int)Math.Ceiling((double)bitmap.PixelHeight / (double)8)];
            for (int i = 0; i < bitmap.PixelWidth; i++)
            {
                for (int j = 0; j < Math.Ceiling((double)bitmap.PixelHeight / (double)8); j++)
                {
                    for (int n = 0; n < 8; n++)
                    {
                        if ((j * 8 + n) < bitmap.PixelHeight)
                        {
                            // Row n of band j sets bit 7-n of column i, so a printed pixel in the
                            // band's third row (n = 2) sets 0x20.
                            array2D[i + j * bitmap.PixelWidth] |= (byte)(bits[i + (j * 8 + n) * bitmap.PixelWidth] << (7 - n));
                        }
                    }
                }
            }

            mstream = new MemoryStream();

            // Each band is written as a different table prefix, the width in two bytes low byte
            // first, one byte per column, and a closing 0x0a.
            for (int i = 0; i < array2D.Length / bitmap.PixelWidth; i++)
            {
                byte[] lineStart = DataConverter.HexToBytes(StringTable.Get(-1170984250));

                mstream.Write(lineStart, 0, lineStart.Length);

                mstream.WriteByte((byte)(bitmap.PixelWidth & 0xff));
                mstream.WriteByte((byte)((bitmap.PixelWidth >> 8) & 0xff));

                byte[] singleLine = new byte[bitmap.PixelWidth];
                Array.Copy(array2D, i * bitmap.PixelWidth, singleLine, 0, singleLine.Length);
                mstream.Write(singleLine, 0, singleLine.Length);

                mstream.WriteByte(0x0a);

            }

            byte[] cmdBy2DArray = mstream.ToArray();

            // A tie goes to the column-packed form. For a blank image 100 wide and 8 tall, the run
            // form is eight rows of prefix plus 4 bytes, and the column form is one band of prefix
            // plus 103 bytes.
            if (cmdByPixel.Length >= cmdBy2DArray.Length)
            {
                return cmdBy2DArray;
            }
            else
            {
                return cmdByPixel;
            }


        }

        /// <summary>
        /// Create the print command for the specified barcode data.
        /// </summary>
        /// <param name="barcodeData">A dictionary holding the barcode data, height and type.</param>
        /// <returns>A byte array used to write the barcode to LORBETIX, or null if the data cannot be encoded.</returns>
        public static byte[] getBarcodeCommand(Dictionary<string, string> barcodeData)
        {
            // Reads three entries from the dictionary: the data, the height and the barcode type.
            // It returns null whenever any of them is missing or unusable.
            Logger3.Trace(StringTable.Get(-1170981860) + CommandNames.Separator + StringTable.Get(-1170984235), StringTable.Get(-1170984207) + DictionaryHelper2.Dump<string, string>(barcodeData), LogCategory.FUNCTION);

            string sourceBarcode;
            string strHeight;
            string barcodeType;
            // TryGetValue leaves the out variable null when the key is absent, so the null check
            // below also covers missing keys.
            barcodeData.TryGetValue(StringTable.Get(-1170984185), out sourceBarcode);
            barcodeData.TryGetValue(StringTable.Get(-1170984145), out strHeight);
            barcodeData.TryGetValue(StringTable.Get(-1170984141), out barcodeType);
            if (sourceBarcode == null || strHeight == null || barcodeType == null)
            {
                return null;
            }
            if (sourceBarcode == string.Empty)
            {
                return null;
            }
            int stringLength;
            try
            {
                // The parsed height is later written as one byte. In the default unchecked context
                // only the low eight bits survive, so 300 becomes 44. Text that is not a number,
                // or is out of int range, makes Parse throw, and the method returns null.
                stringLength = int.Parse(strHeight);
            }
            catch (Exception)
            {
                return null;
            }

            String indBarcode = string.Empty;

            if (barcodeType == StringTable.Get(-1170984123))//Code 39
            {
                indBarcode = StringTable.Get(-1170984100);
                // Each character must appear in Code39Indexes, or the whole call returns null. Its
                // bar pattern is appended, followed by a table separator string, and start and
                // stop strings enclose the result.
                for (int i = 0; i < sourceBarcode.Length; i++)
                {
                    char chr = sourceBarcode[i];
                    if (!BarcodeTables.Code39Indexes.ContainsKey(chr))
                    {//it is not code 39 data, return null.
                        return null;
                    }
                    int ind = BarcodeTables.Code39Indexes[chr];
                    string str = BarcodeTables.Code39Patterns[ind];
                    indBarcode = indBarcode + str + StringTable.Get(-1170984096);
                }
                indBarcode = indBarcode + StringTable.Get(-1170984072);
                // Each pattern character stands for one module. More than 384 modules cannot be
                // spread across the line, so null is returned.
                if (indBarcode.Length > 384)
                {
                    return null;
                }

                return BuildBarcodeFrame(indBarcode, stringLength);

            }
            else if (barcodeType == StringTable.Get(-1170984051))//Code 128
            {
                indBarcode = StringTable.Get(-1170984057);
                // The checksum starts at 104 and adds each character's table index times its
                // one-based position, then is reduced modulo 103. If the table gave indexes 33 and
                // 34, the sum would be 104 + 33 + 68 = 205, and 205 % 103 = 102 picks the check
                // pattern.
                int checksum = 104;

                for (int i = 0; i < sourceBarcode.Length; i++)
                {
                    char chr = sourceBarcode[i];

                    if (!BarcodeTables.Code128Indexes.ContainsKey(chr))
                    {
                        return null;
                    }
                    int index = BarcodeTables.Code128Indexes[chr];
                    string str = BarcodeTables.Code128Patterns[index];
                    indBarcode = indBarcode + str;
                    checksum += (index * (i + 1));
                }
                checksum = checksum % 103;
                // The check character's pattern is taken from the same pattern table by the
                // checksum value, and then the stop string is appended.
                indBarcode = indBarcode + BarcodeTables.Code128Patterns[checksum];
                indBarcode = indBarcode + StringTable.Get(-1170984023);
                if (indBarcode.Length > 384)
                {
                    return null;
                }
                return BuildBarcodeFrame(indBarcode, stringLength);

            }

            // Any barcode type other than the two handled above yields null.
            return null;
        }

        /// <summary>
        /// Turns a module string into a command. The pattern strings must hold only '0' and '1',
        /// because they are parsed base 2, eight characters at a time.
        /// </summary>
        private static byte[] BuildBarcodeFrame(string indBarcode, int stringLength)
        {
            MemoryStream mstream;
            int i = 0;
            string strLine = string.Empty;
            // Each module is repeated 384 / length times, using integer division, to widen the
            // bars. For example, 100 modules repeat 3 times, giving 300 characters.
            int repeat = 384 / indBarcode.Length;
            for (i = 0; i < indBarcode.Length; i++)
            {
                for (int n = 0; n < repeat; n++)
                {
                    strLine = strLine + (indBarcode[i].ToString());

                }
            }
            indBarcode = strLine;
            // Pads with the table separator string until the length is a multiple of eight, so
            // that every byte below gets a full eight characters. The 300-character example is
            // padded to 304.
            while ((indBarcode.Length % 8) != 0)
            {
                indBarcode = indBarcode + StringTable.Get(-1170984096);
            }
            mstream = new MemoryStream();
            byte[] lineStart = DataConverter.HexToBytes(StringTable.Get(-1170984003));
            // Only the first three bytes of the decoded prefix are written.
            mstream.Write(lineStart, 0, 3);

            // The height is written as a single byte, so values above 255 keep only their low
            // eight bits.
            mstream.WriteByte((byte)stringLength);

            // The padded module count, low byte first: 304 gives 0x30, then 0x01.
            mstream.WriteByte((byte)((indBarcode.Length) & 0xff));
            mstream.WriteByte((byte)(((indBarcode.Length) >> 8) & 0xff));

            for (i = 0; i < indBarcode.Length; i = i + 8)
            {
                // Each group of eight characters becomes one byte with the first character in the
                // highest bit, so "10110000" becomes 0xB0.
                mstream.WriteByte(Convert.ToByte(indBarcode.Substring(i, 8), 2));
            }
            return mstream.ToArray();

        }

        /// <summary>
        /// Create the corresponding command byte array for writing unicode (3 bytes) to LORBETIX.
        /// </summary>
        /// <param name="data">The unicode string in format like, "\ue3ae\ue456".</param>
        /// <returns>A byte array that has the formated data to write unicode to LORBETIX</returns>
        public static byte[] getUnicodeCommand(string data)
        {
            // Builds a command from hex text: a table prefix, the payload length in two bytes low
            // byte first, then the payload.
            Logger3.Trace(StringTable.Get(-1170981860) + CommandNames.Separator + StringTable.Get(-1170983992), StringTable.Get(-1170983980) + data, LogCategory.FUNCTION);
            data = TextNormalizer.Normalize(data);

            int i;
            string orgStr = EscapeNonAscii(data);
            string str = string.Empty;
            i = 0;
            while (i < orgStr.Length)
            {
                // A backslash followed by 'u', whether made by EscapeNonAscii or already present
                // in the input, is treated as an escape. The text between positions i+2 and i+6 is
                // taken through Slice, and the index skips the six-character escape.
                if (((i + 1) < orgStr.Length) && (orgStr[i] == '\\') && (orgStr[i + 1] == 'u'))
                {
                    str += DictionaryHelper2.Slice(orgStr, i + 2, i + 6);
                    i += 6;
                }
                else
                {
                    // Any other character contributes the hex of its low byte. When that hex is
                    // two characters long, a table string is placed in front of it.
                    string str3 = DataConverter.ToHex((byte)(orgStr[i] & 0xff));

                    if (str3.Length == 2)
                    {
                        str3 = StringTable.Get(-1170983963) + str3;
                    }

                    str += str3;

                    i++;

                }
            }

            // Two hex digits make one byte. For example, 12 hex digits give a length of 6, written
            // as 06 then 00.
            int length = str.Length / 2;

            byte lenByte1 = (byte)((length) & 0xff);
            byte lenByte2 = (byte)(((length) >> 8) & 0xff);
            string strLen = DataConverter.ToHex(lenByte1) + DataConverter.ToHex(lenByte2);

            return DataConverter.HexToBytes(StringTable.Get(-1170983940) + strLen + str);
        }

        /// <summary>
        /// Works on UTF-16 code units, so a character outside the basic plane becomes two escapes,
        /// one for each surrogate. Characters up to 127 are copied unchanged.
        /// </summary>
        private static string EscapeNonAscii(string str)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            string tmp = str;
            for (int i = 0; i < tmp.Length; i++)
            {
                char c = tmp[i];
                if (c > 127)
                {
                    string prefix = StringTable.Get(-1170984951);
                    int code = c;
                    // The code value is formatted with a format string taken from the table, and
                    // the result is appended after the table prefix.
                    String hex = prefix + code.ToString(StringTable.Get(-1170984960));
                    sb.Append(hex);

                }
                else
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();

        }

        /// <summary>
        /// Can only raise the flags. Passing false leaves a flag as it was, so neither flag can be
        /// cleared through this method.
        /// </summary>
        internal void SetStopFlags(bool stopRequested, bool aborted)
        {
            lock (this)
            {
                if (stopRequested)
                {
                    isStopRequested = true;
                }
                if (aborted)
                {
                    isAborted = true;
                }
            }
        }

        /// <summary>
        /// Checks that the link is ready for the current phase. For Bluetooth, Ble, Serial and USB,
        /// the link states None, Connecting and Disconnecting each report COMM_LINK_UNINITIALIZED
        /// with their own message and return false. The Audio and None phases are not checked and
        /// pass.
        /// </summary>
        private bool ValidateLinkState()
        {
            if (GetConnectionPhase() == LinkState.Bluetooth || GetConnectionPhase() == LinkState.Ble)
            {
                if (GetLinkState() == ConnectionState2.None)
                {
                    reportErrorCommInternal(Error.COMM_LINK_UNINITIALIZED, StringTable.Get(-1170984933));
                    return false;
                }
                if (GetLinkState() == ConnectionState2.Connecting)
                {
                    reportErrorCommInternal(Error.COMM_LINK_UNINITIALIZED, StringTable.Get(-1170984883));
                    return false;
                }
                if (GetLinkState() == ConnectionState2.Disconnecting)
                {
                    reportErrorCommInternal(Error.COMM_LINK_UNINITIALIZED, StringTable.Get(-1170984843));
                    return false;
                }
            }
            else if (GetConnectionPhase() == LinkState.Serial)
            {
                if (GetLinkState() == ConnectionState2.None)
                {
                    reportErrorCommInternal(Error.COMM_LINK_UNINITIALIZED, StringTable.Get(-1170984770));
                    return false;
                }
                if (GetLinkState() == ConnectionState2.Connecting)
                {
                    reportErrorCommInternal(Error.COMM_LINK_UNINITIALIZED, StringTable.Get(-1170984721));
                    return false;
                }
                if (GetLinkState() == ConnectionState2.Disconnecting)
                {
                    reportErrorCommInternal(Error.COMM_LINK_UNINITIALIZED, StringTable.Get(-1170984686));
                    return false;
                }
                // For Serial only, a Connected link also fails with COMM_ERROR when the session is
                // in UsbHid mode.
                if (GetLinkState() == ConnectionState2.Connected && DeviceInfoProvider.GetMode() == DeviceSession.OperationMode.UsbHid)
                {
                    reportErrorCommInternal(Error.COMM_ERROR, StringTable.Get(-1170984614));
                    return false;
                }
            }
            else if (GetConnectionPhase() == LinkState.Usb)
            {
                if (GetLinkState() == ConnectionState2.None)
                {
                    reportErrorCommInternal(Error.COMM_LINK_UNINITIALIZED, StringTable.Get(-1170984603));
                    return false;
                }
                if (GetLinkState() == ConnectionState2.Connecting)
                {
                    reportErrorCommInternal(Error.COMM_LINK_UNINITIALIZED, StringTable.Get(-1170984559));
                    return false;
                }
                if (GetLinkState() == ConnectionState2.Disconnecting)
                {
                    reportErrorCommInternal(Error.COMM_LINK_UNINITIALIZED, StringTable.Get(-1170984509));
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// A null or empty extra is passed on as string.Empty. ConnectWithPort treats empty as
        /// meaning no extra, so both calls behave the same for those inputs. The API version is
        /// logged on every call.
        /// </summary>
        private void ConnectDevice(string portName, string extra)
        {
            Logger3.Trace(StringTable.Get(-1170981860) + CommandNames.Separator + StringTable.Get(-1170984458), StringTable.Get(-1170983398) + portName + StringTable.Get(-1170983377) + extra, LogCategory.FUNCTION);
            Logger3.Trace(StringTable.Get(-1170981860) + CommandNames.Separator + StringTable.Get(-1170984458), StringTable.Get(-1170983347) + getApiVersion(), LogCategory.FUNCTION);
            if (extra == null || DictionaryHelper2.AreEqual(extra, string.Empty))
            {
                ConnectWithPort(portName, string.Empty);
                return;
            }
            ConnectWithPort(portName, extra);
        }

        /// <summary>
        /// Start a bluetooth connection on the given port.
        /// </summary>
        /// <param name="portName">The port name of the bluetooth device.</param>
        public void connectBT(string portName)
        {
            // Always starts with no extra, so the session result type is not set to Extended on
            // this path.
            Logger3.Trace(StringTable.Get(-1170981860) + CommandNames.Separator + StringTable.Get(-1170984458), StringTable.Get(-1170983398) + portName, LogCategory.FUNCTION);
            Logger3.Trace(StringTable.Get(-1170981860) + CommandNames.Separator + StringTable.Get(-1170984458), StringTable.Get(-1170983347) + getApiVersion(), LogCategory.FUNCTION);
            ConnectWithPort(portName, string.Empty);
        }

        /// <summary>
        /// Starts Bluetooth only from the None phase. In every other phase it reports
        /// INVALID_FUNCTION_IN_CURRENT_CONNECTION_MODE, and for Bluetooth, Ble and USB the message
        /// differs while the link is still Connecting.
        /// </summary>
        internal void ConnectWithPort(string portName, string extra)
        {
            if (!EnsureListenerSet())
            {
                return;
            }
            // A null or empty port is rejected before any state changes, so the phase stays None.
            if (portName == null || portName.Equals(string.Empty))
            {
                reportErrorCommInternal(Error.INPUT_INVALID, StringTable.Get(-1170983341));
                return;
            }
            if (GetConnectionPhase() == LinkState.None)
            {
                // The same relay objects are registered again on sessionManager and PlainChannel
                // before the start.
                sessionManager.SetDeviceCallbacks(connectionEventHandler);
                PlainChannel.SetListener(bluetoothEventHandler);
                sessionManager.SetCommandCallbacks(statusEventHandler);
                PlainChannel.SetResultListener(deviceEventHandler);
                // Phase and link state are set before StartBluetooth runs, so they are already in
                // place if its callbacks fire during the start. A second call made meanwhile
                // reaches the Bluetooth error branch below.
                SetConnectionPhase(LinkState.Bluetooth);
                SetLinkState(ConnectionState2.Connecting);
                connectedPort = portName;
                commandBuffer.Clear();
                DeviceInfoProvider.ResetState();
                // A non-empty extra switches the session to the Extended result type and stores
                // the text as its last result.
                if (extra != null && !DictionaryHelper2.AreEqual(extra, string.Empty))
                {
                    DeviceInfoProvider.SetResultType(DeviceSession.ResultType.Extended);
                    DeviceInfoProvider.SetLastResult(extra);
                }
                PlainChannel.StartBluetooth(portName);
                return;
            }
            if (GetConnectionPhase() == LinkState.Audio)
            {
                reportErrorCommInternal(Error.INVALID_FUNCTION_IN_CURRENT_CONNECTION_MODE, StringTable.Get(-1170983301));
                return;
            }
            if (GetConnectionPhase() == LinkState.Bluetooth)
            {
                if (GetLinkState() == ConnectionState2.Connecting)
                {
                    reportErrorCommInternal(Error.INVALID_FUNCTION_IN_CURRENT_CONNECTION_MODE, StringTable.Get(-1170983263));
                    return;
                }
                reportErrorCommInternal(Error.INVALID_FUNCTION_IN_CURRENT_CONNECTION_MODE, StringTable.Get(-1170983194));
                return;
            }
            if (GetConnectionPhase() == LinkState.Ble)
            {
                if (GetLinkState() == ConnectionState2.Connecting)
                {
                    reportErrorCommInternal(Error.INVALID_FUNCTION_IN_CURRENT_CONNECTION_MODE, StringTable.Get(-1170983108));
                    return;
                }
                reportErrorCommInternal(Error.INVALID_FUNCTION_IN_CURRENT_CONNECTION_MODE, StringTable.Get(-1170983030));
                return;
            }
            if (GetConnectionPhase() == LinkState.Serial)
            {
                reportErrorCommInternal(Error.INVALID_FUNCTION_IN_CURRENT_CONNECTION_MODE, StringTable.Get(-1170982951));
                return;
            }
            if (GetConnectionPhase() == LinkState.Usb)
            {
                if (GetLinkState() == ConnectionState2.Connecting)
                {
                    reportErrorCommInternal(Error.INVALID_FUNCTION_IN_CURRENT_CONNECTION_MODE, StringTable.Get(-1170983936));
                    return;
                }
                reportErrorCommInternal(Error.INVALID_FUNCTION_IN_CURRENT_CONNECTION_MODE, StringTable.Get(-1170983863));
                return;
            }
            // Reached only for a phase value that none of the checks above match.
            reportErrorCommInternal(Error.INVALID_FUNCTION_IN_CURRENT_CONNECTION_MODE, string.Empty);
        }

        /// <summary>
        /// Stop the bluetooth connection.
        /// </summary>
        public void disconnectBT()
        {
            Logger3.Trace(StringTable.Get(-1170981860) + CommandNames.Separator + StringTable.Get(-1170983809), string.Empty, LogCategory.FUNCTION);
            DisconnectInternal();
        }

        /// <summary>
        /// Does not change the phase or link state itself. It only asks the active transport to
        /// stop, or reports why it can't.
        /// </summary>
        internal void DisconnectInternal()
        {
            if (!EnsureListenerSet())
            {
                return;
            }
            if (GetConnectionPhase() == LinkState.Bluetooth)
            {
                if (GetLinkState() == ConnectionState2.Connecting)
                {
                    reportErrorCommInternal(Error.INVALID_FUNCTION_IN_CURRENT_CONNECTION_MODE, StringTable.Get(-1170983804));
                    return;
                }
                // After TryInitializeConnection, sessionManager owns the port, so it is stopped
                // and disconnected instead of PlainChannel.
                if (DirectMode)
                {
                    sessionManager.Stop();
                    sessionManager.Disconnect();
                    return;
                }
                PlainChannel.StopBluetooth();
                return;
            }
            if (GetConnectionPhase() == LinkState.Ble)
            {
                if (GetLinkState() == ConnectionState2.Connecting)
                {
                    reportErrorCommInternal(Error.INVALID_FUNCTION_IN_CURRENT_CONNECTION_MODE, StringTable.Get(-1170983804));
                    return;
                }
                // A Ble link that has finished connecting cannot be closed here, and reports
                // Error.UNKNOWN.
                reportErrorCommInternal(Error.UNKNOWN, string.Empty);
                return;
            }
            if (GetConnectionPhase() == LinkState.Audio)
            {
                reportErrorCommInternal(Error.INVALID_FUNCTION_IN_CURRENT_CONNECTION_MODE, StringTable.Get(-1170983719));
                return;
            }
            if (GetConnectionPhase() == LinkState.Serial)
            {
                reportErrorCommInternal(Error.INVALID_FUNCTION_IN_CURRENT_CONNECTION_MODE, StringTable.Get(-1170983618));
                return;
            }
            if (GetConnectionPhase() == LinkState.Usb)
            {
                reportErrorCommInternal(Error.INVALID_FUNCTION_IN_CURRENT_CONNECTION_MODE, StringTable.Get(-1170983530));
                return;
            }
            // Reached when no phase matched, including the None phase.
            reportErrorCommInternal(Error.COMM_LINK_UNINITIALIZED, StringTable.Get(-1170986483));
        }

        /// <summary>
        /// Collects device paths for five vendor and product ID pairs, in a fixed order. The first
        /// two pairs are the ones startUsb hands to PlainChannel, and the last three go to
        /// IccChannel. Paths are appended as found, with no check for duplicates.
        /// </summary>
        internal List<string> GetUsbDevicePaths()
        {
            Logger3.Trace(StringTable.Get(-1170981860) + CommandNames.Separator + StringTable.Get(-1170986429), string.Empty, LogCategory.FUNCTION);
            List<string> paths = new List<string>();
            List<string> found = usb_hid.USB_HID_Get_DevicePath(StringTable.Get(-1170986392), StringTable.Get(-1170986395));
            for (int i = 0; i < found.Count; i++)
            {
                paths.Add(found[i]);
            }
            found = usb_hid.USB_HID_Get_DevicePath(StringTable.Get(-1170986370), StringTable.Get(-1170986395));
            for (int i = 0; i < found.Count; i++)
            {
                paths.Add(found[i]);
            }
            found = usb_hid.USB_HID_Get_DevicePath(StringTable.Get(-1170986392), StringTable.Get(-1170986357));
            for (int i = 0; i < found.Count; i++)
            {
                paths.Add(found[i]);
            }
            found = usb_hid.USB_HID_Get_DevicePath(StringTable.Get(-1170986364), StringTable.Get(-1170986357));
            for (int i = 0; i < found.Count; i++)
            {
                paths.Add(found[i]);
            }
            found = usb_hid.USB_HID_Get_DevicePath(StringTable.Get(-1170986392), StringTable.Get(-1170986351));
            for (int i = 0; i < found.Count; i++)
            {
                paths.Add(found[i]);
            }
            return paths;
        }

        /// <summary>
        /// Start a USB connection process.
        /// </summary>
        public void startUsb()
        {
            Logger3.Trace(StringTable.Get(-1170981860) + CommandNames.Separator + StringTable.Get(-1170986326), string.Empty, LogCategory.FUNCTION);

            // Like ConnectWithPort, this starts a connection only from the None phase, and every
            // other phase reports an error whose text depends on that phase.
            if (!EnsureListenerSet())
            {
                return;
            }
            if (GetConnectionPhase() == LinkState.None)
            {
                // The PlainChannel device group is checked first, so when devices from both groups
                // are attached, this path wins.
                if (usb_hid.USB_HID_Detect(StringTable.Get(-1170986392), StringTable.Get(-1170986395)) || usb_hid.USB_HID_Detect(StringTable.Get(-1170986370), StringTable.Get(-1170986395)))
                {
                    sessionManager.SetDeviceCallbacks(connectionEventHandler);
                    PlainChannel.SetListener(bluetoothEventHandler);
                    sessionManager.SetCommandCallbacks(statusEventHandler);
                    PlainChannel.SetResultListener(deviceEventHandler);
                    SetConnectionPhase(LinkState.Usb);
                    SetLinkState(ConnectionState2.Connecting);
                    commandBuffer.Clear();
                    DeviceInfoProvider.ResetState();
                    DeviceInfoProvider.SetHostName(string.Empty);
                    // Marks the non-direct path and clears usbDescriptor and the host name, so
                    // TryInitializeConnection will later detect the device rather than start a
                    // named one.
                    isDirectUsb = false;
                    usbDescriptor = string.Empty;
                    PlainChannel.StartUsb();
                    return;
                }
                // Falls through to the IccChannel group, registers its relays, marks the direct
                // path and starts the default session.
                if (usb_hid.USB_HID_Detect(StringTable.Get(-1170986392), StringTable.Get(-1170986357)) || usb_hid.USB_HID_Detect(StringTable.Get(-1170986364), StringTable.Get(-1170986357)) || usb_hid.USB_HID_Detect(StringTable.Get(-1170986392), StringTable.Get(-1170986351)))
                {
                    IccChannel.SetCardReader(audioRoute);
                    IccChannel.SetDeviceListener(audioChannel);
                    SetConnectionPhase(LinkState.Usb);
                    SetLinkState(ConnectionState2.Connecting);
                    commandBuffer.Clear();
                    DeviceInfoProvider.ResetState();
                    isDirectUsb = true;
                    usbDescriptor = string.Empty;
                    IccChannel.StartDefaultSession();
                    return;
                }
                // No known device was detected, so the phase stays None and a later call can
                // retry.
                reportErrorCommInternal(Error.FAIL_TO_START_USB, StringTable.Get(-1170986305));
            }
            else if (GetConnectionPhase() == LinkState.Audio)
            {
                reportErrorCommInternal(Error.INVALID_FUNCTION_IN_CURRENT_CONNECTION_MODE, StringTable.Get(-1170986278));
            }
            else if (GetConnectionPhase() == LinkState.Bluetooth)
            {
                reportErrorCommInternal(Error.INVALID_FUNCTION_IN_CURRENT_CONNECTION_MODE, StringTable.Get(-1170986232));
            }
            else if (GetConnectionPhase() == LinkState.Ble)
            {
                reportErrorCommInternal(Error.INVALID_FUNCTION_IN_CURRENT_CONNECTION_MODE, StringTable.Get(-1170986192));
            }
            else if (GetConnectionPhase() == LinkState.Usb)
            {
                if (GetLinkState() == ConnectionState2.Connecting)
                {
                    reportErrorCommInternal(Error.INVALID_FUNCTION_IN_CURRENT_CONNECTION_MODE, StringTable.Get(-1170986127));
                    return;
                }
                reportErrorCommInternal(Error.INVALID_FUNCTION_IN_CURRENT_CONNECTION_MODE, StringTable.Get(-1170986076));
            }
            else if (GetConnectionPhase() == LinkState.Serial)
            {
                reportErrorCommInternal(Error.INVALID_FUNCTION_IN_CURRENT_CONNECTION_MODE, StringTable.Get(-1170986008));
            }
        }

        /// <summary>
        /// Works like startUsb, but connects only the device whose path it is given. The IDs parsed
        /// from that path must match a pair in a group that is currently detected.
        /// </summary>
        internal void StartUsbByPath(String devPath)
        {
            Logger3.Trace(StringTable.Get(-1170981860) + CommandNames.Separator + StringTable.Get(-1170986326), string.Empty, LogCategory.FUNCTION);

            if (!EnsureListenerSet())
            {
                return;
            }

            String VID = string.Empty;
            String PID = string.Empty;
            // Reads the four characters after each table marker as the vendor and product IDs. Any
            // exception, such as from a null path or one too short, reports FAIL_TO_START_USB and
            // changes no state.
            try
            {
                VID = devPath.Substring(devPath.IndexOf(StringTable.Get(-1170982364)) + 4, 4);
                PID = devPath.Substring(devPath.IndexOf(StringTable.Get(-1170982351)) + 4, 4);
            }
            catch (Exception)
            {
                reportErrorCommInternal(Error.FAIL_TO_START_USB, StringTable.Get(-1170986981));
                return;
            }
            if (GetConnectionPhase() == LinkState.None)
            {
                if (usb_hid.USB_HID_Detect(StringTable.Get(-1170986392), StringTable.Get(-1170986395)) || usb_hid.USB_HID_Detect(StringTable.Get(-1170986370), StringTable.Get(-1170986395)))
                {
                    // A detected first-group device is not enough on its own. If the IDs in the
                    // path don't match this group, control falls through to the IccChannel group.
                    if ((DictionaryHelper2.AreEqual(VID, StringTable.Get(-1170986392)) && DictionaryHelper2.AreEqual(PID, StringTable.Get(-1170986395))) || (DictionaryHelper2.AreEqual(VID, StringTable.Get(-1170986370)) && DictionaryHelper2.AreEqual(PID, StringTable.Get(-1170986395))))
                    {
                        sessionManager.SetDeviceCallbacks(connectionEventHandler);
                        PlainChannel.SetListener(bluetoothEventHandler);
                        sessionManager.SetCommandCallbacks(statusEventHandler);
                        PlainChannel.SetResultListener(deviceEventHandler);
                        SetConnectionPhase(LinkState.Usb);
                        SetLinkState(ConnectionState2.Connecting);
                        commandBuffer.Clear();
                        DeviceInfoProvider.ResetState();
                        // The path is kept both as the session host name and as usbDescriptor, so
                        // TryInitializeConnection later starts this exact device.
                        DeviceInfoProvider.SetHostName(devPath);
                        isDirectUsb = false;
                        usbDescriptor = devPath;
                        PlainChannel.StartUsbWithName(devPath);
                        return;
                    }
                }
                if (usb_hid.USB_HID_Detect(StringTable.Get(-1170986392), StringTable.Get(-1170986357)) || usb_hid.USB_HID_Detect(StringTable.Get(-1170986364), StringTable.Get(-1170986357)) || usb_hid.USB_HID_Detect(StringTable.Get(-1170986392), StringTable.Get(-1170986351)))
                {
                    // The three ID pairs match the last three queried by GetUsbDevicePaths, so a
                    // path returned from those queries gets the IccChannel session.
                    if ((DictionaryHelper2.AreEqual(VID, StringTable.Get(-1170986392)) && DictionaryHelper2.AreEqual(PID, StringTable.Get(-1170986357))) || (DictionaryHelper2.AreEqual(VID, StringTable.Get(-1170986364)) && DictionaryHelper2.AreEqual(PID, StringTable.Get(-1170986357))) || (DictionaryHelper2.AreEqual(VID, StringTable.Get(-1170986392)) && DictionaryHelper2.AreEqual(PID, StringTable.Get(-1170986351))))
                    {
                        IccChannel.SetCardReader(audioRoute);
                        IccChannel.SetDeviceListener(audioChannel);
                        SetConnectionPhase(LinkState.Usb);
                        SetLinkState(ConnectionState2.Connecting);
                        commandBuffer.Clear();
                        DeviceInfoProvider.ResetState();
                        isDirectUsb = true;
                        usbDescriptor = devPath;
                        IccChannel.StartSession(devPath);
                        return;
                    }
                }
                // Reached when neither group matched both its detection and the IDs in the path.
                // The phase stays None.
                reportErrorCommInternal(Error.FAIL_TO_START_USB, StringTable.Get(-1170986305));
            }
            else if (GetConnectionPhase() == LinkState.Audio)
            {
                reportErrorCommInternal(Error.INVALID_FUNCTION_IN_CURRENT_CONNECTION_MODE, StringTable.Get(-1170986278));
            }
            else if (GetConnectionPhase() == LinkState.Bluetooth)
            {
                reportErrorCommInternal(Error.INVALID_FUNCTION_IN_CURRENT_CONNECTION_MODE, StringTable.Get(-1170986232));
            }
            else if (GetConnectionPhase() == LinkState.Ble)
            {
                reportErrorCommInternal(Error.INVALID_FUNCTION_IN_CURRENT_CONNECTION_MODE, StringTable.Get(-1170986192));
            }
            else if (GetConnectionPhase() == LinkState.Usb)
            {
                if (GetLinkState() == ConnectionState2.Connecting)
                {
                    reportErrorCommInternal(Error.INVALID_FUNCTION_IN_CURRENT_CONNECTION_MODE, StringTable.Get(-1170986127));
                    return;
                }
                reportErrorCommInternal(Error.INVALID_FUNCTION_IN_CURRENT_CONNECTION_MODE, StringTable.Get(-1170986076));
            }
            else if (GetConnectionPhase() == LinkState.Serial)
            {
                reportErrorCommInternal(Error.INVALID_FUNCTION_IN_CURRENT_CONNECTION_MODE, StringTable.Get(-1170986008));
            }
        }

        /// <summary>
        /// Stop a USB connection process.
        /// </summary>
        public void stopUsb()
        {
            // Logs the call and passes straight to OpenDevice, with no listener or phase check
            // here.
            Logger3.Trace(StringTable.Get(-1170981860) + CommandNames.Separator + StringTable.Get(-1170986946), string.Empty, LogCategory.FUNCTION);
            OpenDevice();
        }
    }
}
