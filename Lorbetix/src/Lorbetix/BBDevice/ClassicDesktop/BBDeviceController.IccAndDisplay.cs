/*
 * Checks caller dictionaries and sends display, phone-number, ICC and session-key requests to the
 * device, picking a route from the connection mode. Each public method first runs the shared
 * guards (listener set, link valid, and for most of them the connection phase), and reports
 * failures through reportErrorCommInternal instead of throwing. updateDisplaySettings turns its
 * nested dictionaries into one concatenated hex TLV string, adds a checksum, stores the result in
 * deviceState and sends it through sessionManager. Most other methods choose a target by mode:
 * IccChannel or a CMD_NOT_AVAILABLE refusal when IsAudioOrDirectUsb holds, sessionManager when
 * DirectMode is set, and PlainChannel otherwise.
 */
using Lorbetix.ValsaVel.ClassicDesktop;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Lorbetix.BBDevice.ClassicDesktop
{
    public partial class BBDeviceController
    {
        #region CoolMethods
        /// <summary>
        /// Builds a hex TLV payload from three sources in data: the Bitmap dictionary (logo plus a
        /// nested title/body text entry), the PromptSettings dictionary, and top-level backlight
        /// keys. Entries are appended in the order of this code, not the dictionary's order. The
        /// first bad value reports INPUT_INVALID and ends the call, so nothing is sent. Absent keys
        /// add nothing, but a present text key holding an empty string still adds a zero-length
        /// entry.
        /// </summary>
        public void updateDisplaySettings(Dictionary<string, object> data)
        {
            // Logs the formatted input before any guard runs, so calls that are then rejected
            // still appear in the trace.
            Logger3.Log(StringTable.GetString(-1170981860) + CommandNames.MethodSeparator + StringTable.GetString(-1170988911), StringTable.GetString(-1170983980) + DataConverter.FormatDictionary(data), LogCategory.FUNCTION);
            // When either guard returns false, the call stops here and this method sends no report
            // of its own for that case.
            if (!EnsureListenerSet())
            {
                return;
            }
            if (!ValidateLinkState())
            {
                return;
            }
            // A busy device is rejected before any parsing, so input errors are only reported
            // while the device is idle.
            if (deviceState.IsBusy())
            {
                reportErrorCommInternal(Error.DEVICE_BUSY, StringTable.GetString(-1170985681) + deviceState.GetStateName() + StringTable.GetString(-1170985639), true);
                return;
            }

            // xmltlv collects the hex payload across every section below. xmlString later receives
            // its checksum and stays empty when no entry was added.
            string xmltlv = "";
            string xmlString = "";
            // The Bitmap value must be a Dictionary<string, object>. Any other type makes the cast
            // below throw, and that is reported as an invalid value, not passed on.
            if (DictionaryHelper2.Contains(data, FieldKeys.Bitmap))
            {
                Dictionary<string, object> dataBitmap;
                try
                {
                    dataBitmap = (Dictionary<string, object>)DictionaryHelper2.Get(data, FieldKeys.Bitmap);
                }
                catch (Exception)
                {
                    reportErrorCommInternal(Error.INPUT_INVALID, FieldKeys.Bitmap + StringTable.GetString(-1170988880) + FieldKeys.InvalidValueMessage);
                    return;
                }
                // The logo is optional inside Bitmap; without it only the text wrapper entry
                // further down is produced for this section.
                if (DictionaryHelper2.Contains(dataBitmap, FieldKeys.Logo))
                {
                    object og = DictionaryHelper2.Get(dataBitmap, FieldKeys.Logo);
                    // A logo may arrive as a hex string, which is only format-checked below, or as
                    // a Bitmap, which is checked for model and size and then converted. Any other
                    // type is rejected with the hex-string message.
                    string image = "";
                    if (og is string)
                    {
                        image = (string)og;
                    }
                    else if (og is Bitmap)
                    {
                        try
                        {
                            Bitmap bitmap = (Bitmap)og;
                            // Bitmaps are accepted only when the tracker's model data, hex-decoded
                            // to UTF-8, matches one of the two ReaderMessages patterns. Any other
                            // model gets LogoNotSupportedMessage. The model lookup runs inside the
                            // try, so a throw there counts as a conversion failure.
                            if (StringUtil.Matches(TlvCodec2.HexToUtf8String(DeviceInfoProvider.GetTracker().GetModelData()), ReaderMessages.MessageText22)
                                || StringUtil.Matches(TlvCodec2.HexToUtf8String(DeviceInfoProvider.GetTracker().GetModelData()), ReaderMessages.MessageText23)
                                )
                            {
                                // Width and height are turned into strings and compared with
                                // FieldKeys.LogoWidth and LogoHeight, so both must match exactly.
                                // One pixel off in either direction is rejected with the
                                // dimensions message.
                                if (bitmap.Width.ToString() != FieldKeys.LogoWidth
                                    || bitmap.Height.ToString() != FieldKeys.LogoHeight)
                                {
                                    reportErrorCommInternal(Error.INPUT_INVALID, FieldKeys.Logo + StringTable.GetString(-1170988880) + FieldKeys.LogoDimensionsMessage);
                                    return;
                                }
                            }
                            else
                            {
                                reportErrorCommInternal(Error.INPUT_INVALID, FieldKeys.Logo + StringTable.GetString(-1170988880) + FieldKeys.LogoNotSupportedMessage);
                                return;
                            }
                            // Conversion runs only after the model and size checks pass. A throw
                            // here is caught below and reported with BitmapConversionMessage,
                            // while the two explicit returns above keep their own messages.
                            image = DataConverter.BitmapToHex(bitmap);
                        }
                        catch (Exception)
                        {
                            reportErrorCommInternal(Error.INPUT_INVALID, FieldKeys.Logo + StringTable.GetString(-1170988880) + FieldKeys.BitmapConversionMessage);
                            return;
                        }
                    }
                    else
                    {
                        reportErrorCommInternal(Error.INPUT_INVALID, FieldKeys.Logo + StringTable.GetString(-1170988880) + FieldKeys.HexStringMessage);
                        return;
                    }

                    // Strings from either branch must be hex when non-empty. An empty value is
                    // normalised to "" and still yields a logo entry with length zero.
                    if (DataConverter.IsNotEmpty(image))
                    {
                        if (!DataConverter.IsHexString(image))
                        {
                            reportErrorCommInternal(Error.INPUT_INVALID, FieldKeys.Logo + StringTable.GetString(-1170988880) + FieldKeys.HexStringMessage);
                            return;
                        }
                    }
                    else
                    {
                        image = "";
                    }

                    // The length field is a byte count: the hex length halved. A logo of 0A0B0C
                    // has 6 characters and gives 3 before IntToHex. The text entries in this
                    // method follow the same tag, length, value pattern.
                    xmltlv += ResourceKeys.LookupText384 + DataConverter.IntToHex(DictionaryHelper2.Length(image) / 2) + image;
                }
                // textTlv holds the title and body as inner entries. After both are read, it is
                // wrapped as one LookupText385 entry, and this happens even when neither key was
                // present.
                string textTlv = "";
                string title = "";
                if (DictionaryHelper2.Contains(dataBitmap, FieldKeys.Title))
                {
                    // Title must be a string. Any other type reports the hex-string message,
                    // matching how the other text keys are handled.
                    object ot = DictionaryHelper2.Get(dataBitmap, FieldKeys.Title);
                    if (ot is string)
                    {
                        title = (string)ot;
                    }
                    else
                    {
                        reportErrorCommInternal(Error.INPUT_INVALID, FieldKeys.Title + StringTable.GetString(-1170988880) + FieldKeys.HexStringMessage);
                        return;
                    }
                    if (DataConverter.IsNotEmpty(title))
                    {
                        if (!DataConverter.IsHexString(title))
                        {
                            reportErrorCommInternal(Error.INPUT_INVALID, FieldKeys.Title + StringTable.GetString(-1170988880) + FieldKeys.HexStringMessage);
                            return;
                        }
                    }
                    else
                    {
                        title = "";
                    }

                    // The first two bytes of the title are read as a little-endian 16-bit value,
                    // which must not exceed 50. A title starting 3200 gives 0x0032 = 50 and
                    // passes, while 3300 gives 51 and is rejected. Titles shorter than four hex
                    // characters skip this check.
                    if (DictionaryHelper2.Length(title) >= 4)
                    {
                        byte[] titleBuffer = DataConverter.HexToBytes(DictionaryHelper2.Substring(title, 0, 4));
                        if ((((titleBuffer[1] & 0xFF) << 8) | (titleBuffer[0] & 0xFF)) > 50)
                        {
                            reportErrorCommInternal(Error.INPUT_INVALID, StringTable.GetString(-1170988856));
                            return;
                        }
                    }
                    // Separately from the prefix check, more than 1204 hex characters (602 bytes)
                    // is rejected with the same message.
                    if (DictionaryHelper2.Length(title) > 1204)
                    {
                        reportErrorCommInternal(Error.INPUT_INVALID, StringTable.GetString(-1170988856));
                        return;
                    }
                    // The title entry goes into textTlv, not straight into xmltlv, so it ends up
                    // nested inside the wrapper entry.
                    textTlv += TlvTags.TitleTag + DataConverter.IntToHex(DictionaryHelper2.Length(title) / 2) + title;
                }
                string body = "";
                if (DictionaryHelper2.Contains(dataBitmap, FieldKeys.Body))
                {
                    // Body is read with the same type, hex and empty-string rules as the title.
                    object ob = DictionaryHelper2.Get(dataBitmap, FieldKeys.Body);
                    if (ob is string)
                    {
                        body = (string)ob;
                    }
                    else
                    {
                        reportErrorCommInternal(Error.INPUT_INVALID, FieldKeys.Body + StringTable.GetString(-1170988880) + FieldKeys.HexStringMessage);
                        return;
                    }
                    if (DataConverter.IsNotEmpty(body))
                    {
                        if (!DataConverter.IsHexString(body))
                        {
                            reportErrorCommInternal(Error.INPUT_INVALID, FieldKeys.Body + StringTable.GetString(-1170988880) + FieldKeys.HexStringMessage);
                            return;
                        }
                    }
                    else
                    {
                        body = "";
                    }

                    // Same two limits as the title: a little-endian prefix above 50, or more than
                    // 1204 hex characters, is rejected, here with the body's own message.
                    if (DictionaryHelper2.Length(body) >= 4)
                    {
                        byte[] bodyBuffer = DataConverter.HexToBytes(DictionaryHelper2.Substring(body, 0, 4));
                        if ((((bodyBuffer[1] & 0xFF) << 8) | (bodyBuffer[0] & 0xFF)) > 50)
                        {
                            reportErrorCommInternal(Error.INPUT_INVALID, StringTable.GetString(-1170988809));
                            return;
                        }
                    }
                    if (DictionaryHelper2.Length(body) > 1204)
                    {
                        reportErrorCommInternal(Error.INPUT_INVALID, StringTable.GetString(-1170988809));
                        return;
                    }
                    textTlv += TlvTags.BodyTag + DataConverter.IntToHex(DictionaryHelper2.Length(body) / 2) + body;
                }
                // Wraps the inner entries. If textTlv is 20 hex characters, the wrapper carries
                // length 10. With neither title nor body, the wrapper still goes out with length
                // zero whenever Bitmap was given.
                xmltlv += ResourceKeys.LookupText385 + DataConverter.IntToHex(DictionaryHelper2.Length(textTlv) / 2) + textTlv;
            }
            // PromptSettings follows the same cast rule as Bitmap. Its entries go straight into
            // xmltlv, in the fixed order written below.
            if (DictionaryHelper2.Contains(data, FieldKeys.PromptSettings))
            {
                Dictionary<string, object> dataPromptSettings;
                try
                {
                    dataPromptSettings = (Dictionary<string, object>)DictionaryHelper2.Get(data, FieldKeys.PromptSettings);
                }
                catch (Exception)
                {
                    reportErrorCommInternal(Error.INPUT_INVALID, FieldKeys.PromptSettings + StringTable.GetString(-1170988880) + FieldKeys.InvalidValueMessage);
                    return;
                }
                // Header text uses the text-key pattern: it must be a string, must be hex when
                // non-empty, and becomes a zero-length entry when empty. Unlike title and body, no
                // prefix or length limit applies.
                if (DictionaryHelper2.Contains(dataPromptSettings, FieldKeys.HeaderText))
                {
                    object og = DictionaryHelper2.Get(dataPromptSettings, FieldKeys.HeaderText);
                    string value = "";
                    if (og is string)
                    {
                        value = (string)og;
                    }
                    else
                    {
                        reportErrorCommInternal(Error.INPUT_INVALID, FieldKeys.HeaderText + StringTable.GetString(-1170988880) + FieldKeys.HexStringMessage);
                        return;
                    }
                    if (DataConverter.IsNotEmpty(value))
                    {
                        if (!DataConverter.IsHexString(value))
                        {
                            reportErrorCommInternal(Error.INPUT_INVALID, FieldKeys.HeaderText + StringTable.GetString(-1170988880) + FieldKeys.HexStringMessage);
                            return;
                        }
                    }
                    else
                    {
                        value = "";
                    }
                    xmltlv += ResourceKeys.LookupText383 + DataConverter.IntToHex(DictionaryHelper2.Length(value) / 2) + value;
                }

                // Prompt text follows exactly the same rules as the header, under tag
                // LookupText392.
                if (DictionaryHelper2.Contains(dataPromptSettings, FieldKeys.PromptText))
                {
                    object og = DictionaryHelper2.Get(dataPromptSettings, FieldKeys.PromptText);
                    string value = "";
                    if (og is string)
                    {
                        value = (string)og;
                    }
                    else
                    {
                        reportErrorCommInternal(Error.INPUT_INVALID, FieldKeys.PromptText + StringTable.GetString(-1170988880) + FieldKeys.HexStringMessage);
                        return;
                    }
                    if (DataConverter.IsNotEmpty(value))
                    {
                        if (!DataConverter.IsHexString(value))
                        {
                            reportErrorCommInternal(Error.INPUT_INVALID, FieldKeys.PromptText + StringTable.GetString(-1170988880) + FieldKeys.HexStringMessage);
                            return;
                        }
                    }
                    else
                    {
                        value = "";
                    }
                    xmltlv += ResourceKeys.LookupText392 + DataConverter.IntToHex(DictionaryHelper2.Length(value) / 2) + value;
                }

                // ButtonInfo must itself be a dictionary. A byte is emitted only when at least one
                // of YesBtn, NoBtn or YesDefault is present. Otherwise the key adds nothing and no
                // error is raised.
                if (DictionaryHelper2.Contains(dataPromptSettings, FieldKeys.ButtonInfo))
                {
                    object foobj = DictionaryHelper2.Get(dataPromptSettings, FieldKeys.ButtonInfo);
                    if (foobj is Dictionary<string, object>)
                    {
                        try
                        {
                            Dictionary<string, object> dataButtonInfo = (Dictionary<string, object>)foobj;
                            if (DictionaryHelper2.Contains(dataButtonInfo, FieldKeys.YesBtn)
                                || DictionaryHelper2.Contains(dataButtonInfo, FieldKeys.NoBtn)
                                || DictionaryHelper2.Contains(dataButtonInfo, FieldKeys.YesDefault))
                            {
                                // The byte starts at 0xF0, and each falsy flag sets one low bit:
                                // YesBtn is bit 0, NoBtn bit 1, YesDefault bit 2. For example,
                                // YesBtn 0, NoBtn true and YesDefault "false" give 0xF0|1|4 =
                                // 0xF5. Three truthy flags leave 0xF0.
                                byte buttonInfo = 0xF0;
                                if (DictionaryHelper2.Contains(dataButtonInfo, FieldKeys.YesBtn))
                                {
                                    object yesbtn = DictionaryHelper2.Get(dataButtonInfo, FieldKeys.YesBtn);
                                    // A string is tried as an integer first, so "0" sets the bit
                                    // and "5" does not. Only when integer parsing throws is it
                                    // read as a boolean. If that second parse throws too, the
                                    // exception reaches the outer catch and is reported as an
                                    // invalid ButtonInfo.
                                    if (yesbtn is string)
                                    {
                                        try
                                        {
                                            if (IntParser.Parse((string)yesbtn) == 0)
                                            {
                                                buttonInfo |= 1;
                                            }
                                        }
                                        catch (Exception)
                                        {
                                            if (!BoolParser.Parse((string)yesbtn))
                                            {
                                                buttonInfo |= 1;
                                            }
                                        }
                                    }
                                    else if (yesbtn is int)
                                    {
                                        if ((int)yesbtn == 0) { buttonInfo |= 1; }
                                    }
                                    else if (yesbtn is bool)
                                    {
                                        if (!(bool)yesbtn)
                                        {
                                            buttonInfo |= 1;
                                        }
                                    }
                                    else
                                    {
                                        reportErrorCommInternal(Error.INPUT_INVALID, FieldKeys.YesBtn + StringTable.GetString(-1170988880) + FieldKeys.InvalidValueMessage);
                                        return;
                                    }
                                }
                                // NoBtn is read with the same string, int and bool rules as
                                // YesBtn, but sets bit 1 (value 2).
                                if (DictionaryHelper2.Contains(dataButtonInfo, FieldKeys.NoBtn))
                                {
                                    object nobtn = DictionaryHelper2.Get(dataButtonInfo, FieldKeys.NoBtn);
                                    if (nobtn is string)
                                    {
                                        try
                                        {
                                            if (IntParser.Parse((string)nobtn) == 0)
                                            {
                                                buttonInfo |= 2;
                                            }
                                        }
                                        catch (Exception)
                                        {
                                            if (!BoolParser.Parse((string)nobtn))
                                            {
                                                buttonInfo |= 2;
                                            }
                                        }
                                    }
                                    else if (nobtn is int)
                                    {
                                        if ((int)nobtn == 0) { buttonInfo |= 2; }
                                    }
                                    else if (nobtn is bool)
                                    {
                                        if (!(bool)nobtn)
                                        {
                                            buttonInfo |= 2;
                                        }
                                    }
                                    else
                                    {
                                        reportErrorCommInternal(Error.INPUT_INVALID, FieldKeys.NoBtn + StringTable.GetString(-1170988880) + FieldKeys.InvalidValueMessage);
                                        return;
                                    }
                                }
                                // YesDefault uses the same rules and sets bit 2 (value 4). Because
                                // bits only ever get set, the order of the three checks does not
                                // change the result.
                                if (DictionaryHelper2.Contains(dataButtonInfo, FieldKeys.YesDefault))
                                {
                                    object yesdefault = DictionaryHelper2.Get(dataButtonInfo, FieldKeys.YesDefault);
                                    if (yesdefault is string)
                                    {
                                        try
                                        {
                                            if (IntParser.Parse((string)yesdefault) == 0)
                                            {
                                                buttonInfo |= 4;
                                            }
                                        }
                                        catch (Exception)
                                        {
                                            if (!BoolParser.Parse((string)yesdefault))
                                            {
                                                buttonInfo |= 4;
                                            }
                                        }
                                    }
                                    else if (yesdefault is int)
                                    {
                                        if ((int)yesdefault == 0) { buttonInfo |= 4; }
                                    }
                                    else if (yesdefault is bool)
                                    {
                                        if (!(bool)yesdefault)
                                        {
                                            buttonInfo |= 4;
                                        }
                                    }
                                    else
                                    {
                                        reportErrorCommInternal(Error.INPUT_INVALID, FieldKeys.YesDefault + StringTable.GetString(-1170988880) + FieldKeys.InvalidValueMessage);
                                        return;
                                    }
                                }
                                // The entry length is fixed at one byte via IntToHex(1), followed
                                // by the two hex digits of the flag byte.
                                xmltlv += TlvTags.ButtonInfoTag + DataConverter.IntToHex(1) + DataConverter.ByteToHex(buttonInfo);
                            }
                        }
                        catch (Exception)
                        {
                            reportErrorCommInternal(Error.INPUT_INVALID, FieldKeys.ButtonInfo + StringTable.GetString(-1170988880) + FieldKeys.InvalidValueMessage);
                            return;
                        }
                    }
                    else
                    {
                        reportErrorCommInternal(Error.INPUT_INVALID, FieldKeys.ButtonInfo + StringTable.GetString(-1170988880) + FieldKeys.InvalidValueMessage);
                        return;
                    }
                }
                // DisappearSec is reduced to one flag. A positive integer or true keeps show true;
                // zero, a negative integer or false clears it. Strings are tried as integers first
                // and read as booleans only when that parse throws.
                if (DictionaryHelper2.Contains(dataPromptSettings, FieldKeys.DisappearSec))
                {
                    object foobj = DictionaryHelper2.Get(dataPromptSettings, FieldKeys.DisappearSec);
                    bool show = true;
                    if (foobj is string)
                    {
                        try
                        {
                            if (IntParser.Parse((string)foobj) > 0)
                            {
                                show = true;
                            }
                            else
                            {
                                show = false;
                            }
                        }
                        catch (Exception)
                        {
                            show = BoolParser.Parse((string)foobj);
                        }
                    }
                    else if (foobj is int)
                    {
                        if ((int)foobj > 0) { show = true; }
                        else
                        {
                            show = false;
                        }
                    }
                    else if (foobj is bool)
                    {
                        show = (bool)foobj;
                    }
                    else
                    {
                        reportErrorCommInternal(Error.INPUT_INVALID, FieldKeys.DisappearSec + StringTable.GetString(-1170988880) + FieldKeys.HexStringMessage);
                        return;
                    }
                    // One of two StringTable values becomes the entry's value depending on show.
                    // Its length is halved from the chosen string, as for the text entries.
                    string disTime = StringTable.GetString(-1170983963);
                    if (!show)
                    {
                        disTime = StringTable.GetString(-1170988750);
                    }
                    xmltlv += TlvTags.DisappearTag + DataConverter.IntToHex(DictionaryHelper2.Length(disTime) / 2) + disTime;
                }
                // Interval accepts an int or an integer string. A bool or any other type is
                // rejected, unlike the button and disappear flags.
                if (DictionaryHelper2.Contains(dataPromptSettings, FieldKeys.Interval))
                {
                    object foobj = DictionaryHelper2.Get(dataPromptSettings, FieldKeys.Interval);
                    int it;
                    if (foobj is string)
                    {
                        try
                        {
                            it = IntParser.Parse((string)foobj);
                        }
                        catch (Exception)
                        {
                            reportErrorCommInternal(Error.INPUT_INVALID, FieldKeys.Interval + StringTable.GetString(-1170988880) + FieldKeys.InvalidValueMessage);
                            return;
                        }
                    }
                    else if (foobj is int)
                    {
                        it = (int)foobj;
                    }
                    else
                    {
                        reportErrorCommInternal(Error.INPUT_INVALID, FieldKeys.Interval + StringTable.GetString(-1170988880) + FieldKeys.InvalidValueMessage);
                        return;
                    }

                    // The range is 1 to 256 inclusive, so 0, negatives and 257 all report
                    // INPUT_INVALID.
                    if (it < 1)
                    { reportErrorCommInternal(Error.INPUT_INVALID, FieldKeys.Interval + StringTable.GetString(-1170988880) + FieldKeys.InvalidValueMessage); return; }
                    if (it > 256)
                    {
                        reportErrorCommInternal(Error.INPUT_INVALID, FieldKeys.Interval + StringTable.GetString(-1170988880) + FieldKeys.InvalidValueMessage);
                        return;
                    }
                    // Stored zero-based, so the sent value spans 0 to 255: 1 becomes 0 and 256
                    // becomes 255.
                    it -= 1;
                    // BuildTlv returning null is treated as an invalid value, and the call stops
                    // before anything is sent.
                    string tmp643 = DataConverter.BuildTlv(it, TlvTags.IntervalTag);
                    if (tmp643 != null)
                    {
                        xmltlv += tmp643;
                    }
                    else
                    {
                        reportErrorCommInternal(Error.INPUT_INVALID, FieldKeys.Interval + StringTable.GetString(-1170988880) + FieldKeys.InvalidValueMessage);
                        return;
                    }
                }

                // Link text follows the text-key pattern and is appended under LinkTextTag, after
                // the interval entry.
                if (DictionaryHelper2.Contains(dataPromptSettings, FieldKeys.LinkText))
                {
                    object og = DictionaryHelper2.Get(dataPromptSettings, FieldKeys.LinkText);
                    string linkText = "";
                    if (og is string)
                    {
                        linkText = (string)og;
                    }
                    else
                    {
                        reportErrorCommInternal(Error.INPUT_INVALID, FieldKeys.LinkText + StringTable.GetString(-1170988880) + FieldKeys.HexStringMessage);
                        return;
                    }
                    if (DataConverter.IsNotEmpty(linkText))
                    {
                        if (!DataConverter.IsHexString(linkText))
                        {
                            reportErrorCommInternal(Error.INPUT_INVALID, FieldKeys.LinkText + StringTable.GetString(-1170988880) + FieldKeys.HexStringMessage);
                            return;
                        }
                    }
                    else
                    {
                        linkText = "";
                    }
                    xmltlv += TlvTags.LinkTextTag + DataConverter.IntToHex(DictionaryHelper2.Length(linkText) / 2) + linkText;
                }

                // The link URL must also be given as hex text. A plain URL string fails
                // IsHexString unless it happens to contain only hex characters.
                if (DictionaryHelper2.Contains(dataPromptSettings, FieldKeys.LinkURL))
                {
                    object og = DictionaryHelper2.Get(dataPromptSettings, FieldKeys.LinkURL);
                    string value = "";
                    if (og is string)
                    {
                        value = (string)og;
                    }
                    else
                    {
                        reportErrorCommInternal(Error.INPUT_INVALID, FieldKeys.LinkURL + StringTable.GetString(-1170988880) + FieldKeys.HexStringMessage);
                        return;
                    }
                    if (DataConverter.IsNotEmpty(value))
                    {
                        if (!DataConverter.IsHexString(value))
                        {
                            reportErrorCommInternal(Error.INPUT_INVALID, FieldKeys.LinkURL + StringTable.GetString(-1170988880) + FieldKeys.HexStringMessage);
                            return;
                        }
                    }
                    else
                    {
                        value = "";
                    }
                    xmltlv += TlvTags.LinkUrlTag + DataConverter.IntToHex(DictionaryHelper2.Length(value) / 2) + value;
                }

                // Footer text is the last PromptSettings entry appended. It has the same string,
                // hex and empty rules as the other text keys.
                if (DictionaryHelper2.Contains(dataPromptSettings, FieldKeys.FooterLeft))
                {
                    object og = DictionaryHelper2.Get(dataPromptSettings, FieldKeys.FooterLeft);
                    string value = "";
                    if (og is string)
                    {
                        value = (string)og;
                    }
                    else
                    {
                        reportErrorCommInternal(Error.INPUT_INVALID, FieldKeys.FooterLeft + StringTable.GetString(-1170988880) + FieldKeys.HexStringMessage);
                        return;
                    }
                    if (DataConverter.IsNotEmpty(value))
                    {
                        if (!DataConverter.IsHexString(value))
                        {
                            reportErrorCommInternal(Error.INPUT_INVALID, FieldKeys.FooterLeft + StringTable.GetString(-1170988880) + FieldKeys.HexStringMessage);
                            return;
                        }
                    }
                    else
                    {
                        value = "";
                    }
                    xmltlv += TlvTags.FooterLeftTag + DataConverter.IntToHex(DictionaryHelper2.Length(value) / 2) + value;
                }
            }
            // TamperBacklight accepts 1 to 10 as an int or integer string. The range errors add
            // extra StringTable text naming the key, with different endings for the low and high
            // bound.
            if (DictionaryHelper2.Contains(data, FieldKeys.TamperBacklight))
            {
                object hb = DictionaryHelper2.Get(data, FieldKeys.TamperBacklight);
                int brightness;
                if (hb is string)
                {
                    try
                    {
                        brightness = IntParser.Parse((string)hb);
                    }
                    catch (Exception)
                    {
                        reportErrorCommInternal(Error.INPUT_INVALID, FieldKeys.TamperBacklight + StringTable.GetString(-1170988880) + FieldKeys.InvalidValueMessage);
                        return;
                    }
                }
                else if (hb is int)
                {
                    brightness = (int)hb;
                }
                else
                {
                    reportErrorCommInternal(Error.INPUT_INVALID, FieldKeys.TamperBacklight + StringTable.GetString(-1170988880) + FieldKeys.InvalidValueMessage);
                    return;
                }
                if (brightness < 1)
                {
                    reportErrorCommInternal(Error.INPUT_INVALID, FieldKeys.TamperBacklight + StringTable.GetString(-1170988880) + FieldKeys.InvalidValueMessage + StringTable.GetString(-1170988723) + FieldKeys.TamperBacklight + StringTable.GetString(-1170988732));
                    return;
                }
                if (brightness > 10)
                {
                    reportErrorCommInternal(Error.INPUT_INVALID, FieldKeys.TamperBacklight + StringTable.GetString(-1170988880) + FieldKeys.InvalidValueMessage + StringTable.GetString(-1170988723) + FieldKeys.TamperBacklight + StringTable.GetString(-1170988689));
                    return;
                }
                // Stored zero-based, like the interval, so 1 is sent as 0 and 10 as 9.
                brightness -= 1;
                string tmp644 = DataConverter.BuildTlv(brightness, ResourceKeys.LookupText390);
                if (tmp644 != null)
                {
                    xmltlv += tmp644;
                }
                else
                {
                    reportErrorCommInternal(Error.INPUT_INVALID, FieldKeys.TamperBacklight + StringTable.GetString(-1170988880) + FieldKeys.InvalidValueMessage);
                    return;
                }
            }

            // The remaining backlight keys pass the raw value straight to BuildTlv, with no type
            // or range check here. Whatever BuildTlv rejects by returning null is reported as
            // invalid for that key.
            if (DictionaryHelper2.Contains(data, FieldKeys.VgaBacklight))
            {
                string tmp645 = DataConverter.BuildTlv(DictionaryHelper2.Get(data, FieldKeys.VgaBacklight), ResourceKeys.LookupText393);
                if (tmp645 != null)
                {
                    xmltlv += tmp645;
                }
                else
                {
                    reportErrorCommInternal(Error.INPUT_INVALID, FieldKeys.VgaBacklight + StringTable.GetString(-1170988880) + FieldKeys.InvalidValueMessage);
                    return;
                }
            }

            if (DictionaryHelper2.Contains(data, FieldKeys.BackBtnBacklightSettingInExtMode))
            {
                // Same null check as the VGA entry, written under BackBtnBacklightTag.
                string tmp646 = DataConverter.BuildTlv(DictionaryHelper2.Get(data, FieldKeys.BackBtnBacklightSettingInExtMode), TlvTags.BackBtnBacklightTag);
                if (tmp646 != null)
                {
                    xmltlv += tmp646;
                }
                else
                {
                    reportErrorCommInternal(Error.INPUT_INVALID, FieldKeys.BackBtnBacklightSettingInExtMode + StringTable.GetString(-1170988880) + FieldKeys.InvalidValueMessage);
                    return;
                }
            }

            if (DictionaryHelper2.Contains(data, FieldKeys.HpMicBacklightSettingInExtMode))
            {
                // Same handling, under ResourceKeys.LookupText411.
                string tmp647 = DataConverter.BuildTlv(DictionaryHelper2.Get(data, FieldKeys.HpMicBacklightSettingInExtMode), ResourceKeys.LookupText411);
                if (tmp647 != null)
                {
                    xmltlv += tmp647;
                }
                else
                {
                    reportErrorCommInternal(Error.INPUT_INVALID, FieldKeys.HpMicBacklightSettingInExtMode + StringTable.GetString(-1170988880) + FieldKeys.InvalidValueMessage);
                    return;
                }
            }

            if (DictionaryHelper2.Contains(data, FieldKeys.IdleBacklightSettingInExtMode))
            {
                // Same handling, under ResourceKeys.LookupText412.
                string tmp648 = DataConverter.BuildTlv(DictionaryHelper2.Get(data, FieldKeys.IdleBacklightSettingInExtMode), ResourceKeys.LookupText412);
                if (tmp648 != null)
                {
                    xmltlv += tmp648;
                }
                else
                {
                    reportErrorCommInternal(Error.INPUT_INVALID, FieldKeys.IdleBacklightSettingInExtMode + StringTable.GetString(-1170988880) + FieldKeys.InvalidValueMessage);
                    return;
                }
            }

            if (DictionaryHelper2.Contains(data, FieldKeys.HLEDBacklightSettingInExtMode))
            {
                // Same handling, under ResourceKeys.LookupText413.
                string tmp649 = DataConverter.BuildTlv(DictionaryHelper2.Get(data, FieldKeys.HLEDBacklightSettingInExtMode), ResourceKeys.LookupText413);
                if (tmp649 != null)
                {
                    xmltlv += tmp649;
                }
                else
                {
                    reportErrorCommInternal(Error.INPUT_INVALID, FieldKeys.HLEDBacklightSettingInExtMode + StringTable.GetString(-1170988880) + FieldKeys.InvalidValueMessage);
                    return;
                }
            }

            if (DictionaryHelper2.Contains(data, FieldKeys.ErrorBacklightSettingInExtMode))
            {
                // Last top-level entry, under ResourceKeys.LookupText414. After this, xmltlv is
                // complete.
                string tmp650 = DataConverter.BuildTlv(DictionaryHelper2.Get(data, FieldKeys.ErrorBacklightSettingInExtMode), ResourceKeys.LookupText414);
                if (tmp650 != null)
                {
                    xmltlv += tmp650;
                }
                else
                {
                    reportErrorCommInternal(Error.INPUT_INVALID, FieldKeys.ErrorBacklightSettingInExtMode + StringTable.GetString(-1170988880) + FieldKeys.InvalidValueMessage);
                    return;
                }
            }

            // The checksum is computed only when at least one entry was appended. With no entries,
            // xmlString stays empty.
            if (!DictionaryHelper2.StringEquals(xmltlv, string.Empty))
            {
                xmlString = Checksum.Compute(xmltlv);
            }
            // This phase check runs after all parsing, so malformed input is reported as
            // INPUT_INVALID even on a MagOnly link, before the availability error.
            if (GetConnectionPhase() == LinkState.MagOnly)
            {
                reportErrorCommInternal(Error.CMD_NOT_AVAILABLE, CommandNames.ErrorPrefix + StringTable.GetString(-1170980880));
                return;
            }
            // Only DirectMode can send display settings. Other modes get CMD_NOT_AVAILABLE with
            // the same message as MagOnly.
            if (DirectMode)
            {
                // The command, payload and checksum are stored in deviceState first, because the
                // send below reads the command data and parameter back from there.
                deviceState.SetCommand(DeviceCommand.UpdateDisplaySettings, 0, xmltlv, xmlString, string.Empty, string.Empty, string.Empty);
                // A call with no recognised keys leaves xmltlv empty and is rejected here with
                // INPUT_INVALID instead of being sent.
                if (!DictionaryHelper2.StringEquals(xmltlv, string.Empty))
                {
                    // The stored command data is split at FieldKeys.CommandHeaderLength. The
                    // leading part goes as the header, the rest as the body, and the stored
                    // parameter goes with them.
                    sessionManager.SendCommand(DeviceState.Slice(deviceState.GetCommandData(), 0, FieldKeys.CommandHeaderLength), 0, DeviceState.Slice(deviceState.GetCommandData(), FieldKeys.CommandHeaderLength), deviceState.GetCommandParameter());
                }
                else
                {
                    reportErrorCommInternal(Error.INPUT_INVALID, StringTable.GetString(-1170988682));
                    return;
                }
            }
            else
            {
                reportErrorCommInternal(Error.CMD_NOT_AVAILABLE, CommandNames.ErrorPrefix + StringTable.GetString(-1170980880));
            }
        }
        /// <summary>
        /// Passes the string dictionary unchanged to sessionManager and checks no keys or values
        /// itself. It runs the link, busy and MagOnly guards but not EnsureListenerSet, and its
        /// messages include FieldKeys.DeprecatedDisplayStringNotice.
        /// </summary>
        public void updateDisplayString(Dictionary<string, string> data)
        {
            Logger3.Log(StringTable.GetString(-1170981860) + CommandNames.MethodSeparator + StringTable.GetString(-1170988668) + FieldKeys.DeprecatedDisplayStringNotice + StringTable.GetString(-1170981385), StringTable.GetString(-1170983980) + data, LogCategory.FUNCTION);
            if (!ValidateLinkState())
            {
                return;
            }
            if (deviceState.IsBusy())
            {
                reportErrorCommInternal(Error.DEVICE_BUSY, StringTable.GetString(-1170985681) + deviceState.GetStateName() + StringTable.GetString(-1170985639), true);
                return;
            }
            if (GetConnectionPhase() == LinkState.MagOnly)
            {
                reportErrorCommInternal(Error.CMD_NOT_AVAILABLE, CommandNames.ErrorPrefix + FieldKeys.DeprecatedDisplayStringNotice);
                return;
            }
            if (DirectMode)
            {
                // The command is marked in deviceState before sessionManager is asked to update,
                // the same order as in updateDisplaySettings.
                deviceState.SetCommand(DeviceCommand.UpdateDisplayString);
                sessionManager.UpdateDisplayString(data);
            }
            else
            {
                reportErrorCommInternal(Error.CMD_NOT_AVAILABLE, CommandNames.ErrorPrefix + FieldKeys.DeprecatedDisplayStringNotice);
            }
        }

        /// <summary>
        /// Checks run in a fixed order: listener, link, MagOnly, uninitialized phase, then audio or
        /// direct USB, and each one returns after its report. Only when all pass does DirectMode
        /// choose between sessionManager and PlainChannel.
        /// </summary>
        public void startGetPhoneNumber()
        {
            Logger3.Log(StringTable.GetString(-1170981860) + CommandNames.MethodSeparator + StringTable.GetString(-1170988642), "", LogCategory.FUNCTION);
            if (!EnsureListenerSet())
            {
                return;
            }
            if (!ValidateLinkState())
            {
                return;
            }
            if (GetConnectionPhase() == LinkState.MagOnly)
            {
                reportErrorCommInternal(Error.CMD_NOT_AVAILABLE, CommandNames.ErrorPrefix + StringTable.GetString(-1170981179));
                return;
            }
            // Because MagOnly is tested first, a MagOnly link reports CMD_NOT_AVAILABLE and never
            // reaches the uninitialized-phase error.
            if (GetConnectionPhase() == LinkState.Uninitialized)
            {
                reportErrorCommInternal(Error.COMM_LINK_UNINITIALIZED, "");
                return;
            }
            // Audio and direct USB links are refused here instead of being routed to IccChannel as
            // the ICC methods do.
            if (IsAudioOrDirectUsb())
            {
                reportErrorCommInternal(Error.CMD_NOT_AVAILABLE, StringTable.GetString(-1170988612));
                return;
            }
            if (DirectMode)
            {
                sessionManager.StartGetPhoneNumber();
            }
            else
            {
                PlainChannel.RequestPinEntry();
            }
        }
        /// <summary>
        /// Uses the same guards and routing as startGetPhoneNumber, with its own StringTable
        /// messages for the MagOnly and audio or direct USB refusals.
        /// </summary>
        public void cancelGetPhoneNumber()
        {
            Logger3.Log(StringTable.GetString(-1170981860) + CommandNames.MethodSeparator + StringTable.GetString(-1170988567), "", LogCategory.FUNCTION);
            if (!EnsureListenerSet())
            {
                return;
            }
            if (!ValidateLinkState())
            {
                return;
            }
            if (GetConnectionPhase() == LinkState.MagOnly)
            {
                reportErrorCommInternal(Error.CMD_NOT_AVAILABLE, CommandNames.ErrorPrefix + StringTable.GetString(-1170981137));
                return;
            }
            if (GetConnectionPhase() == LinkState.Uninitialized)
            {
                reportErrorCommInternal(Error.COMM_LINK_UNINITIALIZED, "");
                return;
            }
            if (IsAudioOrDirectUsb())
            {
                reportErrorCommInternal(Error.CMD_NOT_AVAILABLE, StringTable.GetString(-1170988554));
                return;
            }
            if (DirectMode)
            {
                sessionManager.CancelGetPhoneNumber();
            }
            else
            {
                PlainChannel.RequestSignature();
            }
        }
        #endregion

        #region COMMUNICATION
        /// <summary>
        /// Unlike the display and phone-number methods, this method serves audio or direct USB
        /// links instead of refusing them, and it has no MagOnly or busy check. The uninitialized
        /// phase is the only phase that is rejected.
        /// </summary>
        public void powerOnIcc(Dictionary<string, object> data)
        {
            Logger3.Log(StringTable.GetString(-1170981860) + CommandNames.MethodSeparator + StringTable.GetString(-1170987486), StringTable.GetString(-1170983980) + DictionaryHelper2.ToText<string, object>(data), LogCategory.FUNCTION);
            if (!EnsureListenerSet())
            {
                return;
            }
            if (!ValidateLinkState())
            {
                return;
            }
            if (GetConnectionPhase() == LinkState.Uninitialized)
            {
                reportErrorCommInternal(Error.COMM_LINK_UNINITIALIZED, "");
                return;
            }
            if (IsAudioOrDirectUsb())
            {
                // On this path data is only logged. IccChannel.InitializePrimary receives nothing
                // from it, and the method returns without reaching the DirectMode routing.
                IccChannel.InitializePrimary();
                return;
            }
            if (DirectMode)
            {
                sessionManager.PowerOnIcc(data);
            }
            else
            {
                PlainChannel.RequestMaskedCard();
            }
        }
        /// <summary>
        /// Parameterless overload, identical to the dictionary overload below except that
        /// sessionManager.PowerOffIcc is called without data. Both use
        /// IccChannel.InitializeSecondary on audio or direct USB links.
        /// </summary>
        public void powerOffIcc()
        {
            Logger3.Log(StringTable.GetString(-1170981860) + CommandNames.MethodSeparator + StringTable.GetString(-1170987447), "", LogCategory.FUNCTION);
            if (!EnsureListenerSet())
            {
                return;
            }
            if (!ValidateLinkState())
            {
                return;
            }
            if (GetConnectionPhase() == LinkState.Uninitialized)
            {
                reportErrorCommInternal(Error.COMM_LINK_UNINITIALIZED, "");
                return;
            }
            if (IsAudioOrDirectUsb())
            {
                IccChannel.InitializeSecondary();
                return;
            }
            if (DirectMode)
            {
                sessionManager.PowerOffIcc();
            }
            else
            {
                PlainChannel.RequestCardNumber();
            }
        }
        /// <summary>
        /// Same guards and routing as the parameterless overload. Data is logged and, in DirectMode
        /// only, forwarded.
        /// </summary>
        public void powerOffIcc(Dictionary<string, object> data)
        {
            Logger3.Log(StringTable.GetString(-1170981860) + CommandNames.MethodSeparator + StringTable.GetString(-1170987447), StringTable.GetString(-1170983980) + DictionaryHelper2.ToText<string, object>(data), LogCategory.FUNCTION);
            if (!EnsureListenerSet())
            {
                return;
            }
            if (!ValidateLinkState())
            {
                return;
            }
            if (GetConnectionPhase() == LinkState.Uninitialized)
            {
                reportErrorCommInternal(Error.COMM_LINK_UNINITIALIZED, "");
                return;
            }
            if (IsAudioOrDirectUsb())
            {
                IccChannel.InitializeSecondary();
                return;
            }
            if (DirectMode)
            {
                sessionManager.PowerOffIcc(data);
            }
            else
            {
                PlainChannel.RequestCardNumber();
            }
        }
        /// <summary>
        /// On audio or direct USB links the dictionary is unpacked here into an APDU string and an
        /// optional integer. In the other modes it is forwarded whole, without any checks.
        /// </summary>
        public void sendApdu(Dictionary<string, object> data)
        {
            Logger3.Log(StringTable.GetString(-1170981860) + CommandNames.MethodSeparator + StringTable.GetString(-1170987425), StringTable.GetString(-1170983980) + DictionaryHelper2.ToText<string, object>(data), LogCategory.FUNCTION);
            if (!EnsureListenerSet())
            {
                return;
            }
            if (!ValidateLinkState())
            {
                return;
            }
            if (GetConnectionPhase() == LinkState.Uninitialized)
            {
                reportErrorCommInternal(Error.COMM_LINK_UNINITIALIZED, "");
                return;
            }

            if (IsAudioOrDirectUsb())
            {
                // The APDU entry must exist and be a string. A missing or non-string value reports
                // INPUT_INVALID with an empty message and sends nothing.
                if (data.ContainsKey(StringTable.GetString(-1170987424)))
                {
                    if (DictionaryHelper2.Get(data, StringTable.GetString(-1170987424)) is string)
                    {
                        string apdu = (string)DictionaryHelper2.Get(data, StringTable.GetString(-1170987424));
                        // An optional second entry sends the APDU through SendAddressedBlock with
                        // an integer; without it, SendPlainBlock is used. The integer may be an
                        // int or a numeric string, so both "3" and 3 pass 3.
                        if (data.ContainsKey(StringTable.GetString(-1170987395)))
                        {
                            if (DictionaryHelper2.Get(data, StringTable.GetString(-1170987395)) is string)
                            {
                                try
                                {
                                    // Convert.ToInt32 throws on a non-numeric string such as "abc"
                                    // or on overflow, and the catch turns that into INPUT_INVALID.
                                    // On this string path, exceptions thrown by SendAddressedBlock
                                    // itself land in the same catch.
                                    IccChannel.SendAddressedBlock(apdu, Convert.ToInt32((string)DictionaryHelper2.Get(data, StringTable.GetString(-1170987395))));
                                }
                                catch (Exception)
                                {
                                    reportErrorCommInternal(Error.INPUT_INVALID, "");
                                }
                            }
                            else
                            {
                                // An int is passed through directly with no try. Any other type,
                                // such as a long or a bool, is rejected.
                                if (DictionaryHelper2.Get(data, StringTable.GetString(-1170987395)) is int)
                                {
                                    IccChannel.SendAddressedBlock(apdu, (int)DictionaryHelper2.Get(data, StringTable.GetString(-1170987395)));
                                }
                                else
                                {
                                    reportErrorCommInternal(Error.INPUT_INVALID, "");
                                }
                            }
                        }
                        else
                        {
                            IccChannel.SendPlainBlock(apdu);
                        }
                    }
                    else
                    {
                        reportErrorCommInternal(Error.INPUT_INVALID, "");
                    }
                }
                else
                {
                    reportErrorCommInternal(Error.INPUT_INVALID, "");
                }
                // The method returns whether or not the APDU was sent, so this branch never falls
                // through to the DirectMode routing below.
                return;
            }
            if (DirectMode)
            {
                sessionManager.SendApdu(data);
            }
            else
            {
                PlainChannel.StartCardPayment(data);
            }
        }
        /// <summary>
        /// The log line records only the input prefix, not the contents of data, unlike the
        /// neighbouring methods. Audio or direct USB links are refused. DirectMode forwards data to
        /// sessionManager, and other modes pass it to PlainChannel.
        /// </summary>
        public void injectSessionKey(Dictionary<string, string> data)
        {
            Logger3.Log(StringTable.GetString(-1170981860) + CommandNames.MethodSeparator + StringTable.GetString(-1170987380), StringTable.GetString(-1170983980), LogCategory.FUNCTION);
            if (!EnsureListenerSet())
            {
                return;
            }
            if (!ValidateLinkState())
            {
                return;
            }
            // As in the ICC methods, there is no MagOnly or busy check here; only the
            // uninitialized phase is rejected before the transport test.
            if (GetConnectionPhase() == LinkState.Uninitialized)
            {
                reportErrorCommInternal(Error.COMM_LINK_UNINITIALIZED, "");
                return;
            }
            if (IsAudioOrDirectUsb())
            {
                reportErrorCommInternal(Error.CMD_NOT_AVAILABLE, CommandNames.ErrorPrefix + StringTable.GetString(-1170982566));
                return;
            }
            if (DirectMode)
            {
                sessionManager.InjectSessionKey(data);
            }
            else
            {
                PlainChannel.SendTagTransaction(data);
            }
        }
        #endregion
    }
}
