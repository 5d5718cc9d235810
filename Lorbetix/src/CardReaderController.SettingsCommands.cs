/*
 * Builds hex tag-length-value (TLV) payloads from caller values and writes them to the card reader
 * transport as CommandMessage objects. Most methods take syncLock and return quietly when CanSend
 * or IsReady fails. They check their input through TlvCodec2 and log LogLevel.InvalidInput through
 * Session before anything is written. SendLimits and SendExtendedConfig join TLV pieces and pass
 * the result to SendEncodedCommand, which adds an outer LookupText228 or LookupText229 TLV; the
 * other senders build their own wrapping. Every direct write in this class part first resets
 * SendCount and stores the message in CurrentMessage. LoadSlotTable and SendSlotReset share the
 * slot state: Entries, the key arrays and isInitialized.
 */
using System;
using System.Collections.Generic;
using System.Linq;

internal sealed partial class CardReaderController
{
	/// <summary>
	/// Builds one payload from up to sixteen optional fields plus the required MessageText30 hex
	/// value, then hands it to SendEncodedCommand. If the required value is missing or is not hex,
	/// the method logs and sends nothing.
	/// </summary>
	internal void SendLimits(Dictionary<string, string> values)
	{
		Log(StringTable.fns(-1170955217));
		lock (syncLock)
		{
			if (!CanSend())
			{
				return;
			}
			if (!IsReady())
			{
				return;
			}
			// Accumulates the concatenated TLV pieces as a hex string; each piece is a tag, an
			// EncodeLength byte count and the value.
			string text = string.Empty;
			if (values.ContainsKey(ReaderMessages.MessageText30))
			{
				string text2 = StringUtil.Get(values, ReaderMessages.MessageText30);
				if (!TlvCodec2.IsValidHex(text2))
				{
					Session.Log(LogLevel.InvalidInput, StringTable.fns(-1170955339));
					return;
				}
				// Normalises the value to exactly 8 hex characters. A longer value keeps only its
				// last 8 characters, so "ABCDEF123" becomes "BCDEF123"; a shorter one gets the
				// fixed padding string prepended until it reaches 8.
				if (text2.Length > 8)
				{
					text2 = text2.Substring(text2.Length - 8);
				}
				while (text2.Length < 8)
				{
					text2 = StringTable.fns(-1170984096) + text2;
				}
				// EncodeLength gets the byte count, which is half the hex character count, so 8
				// characters give a length of 4.
				text = text + ResourceKeys.LookupText275 + TlvCodec2.EncodeLength(text2.Length / 2) + text2;
			}
			else
			{
				Session.Log(LogLevel.InvalidInput, StringTable.fns(-1170955215));
				return;
			}
			// Every optional field follows the same three-way rule. On Success the encoded TLV is
			// appended, on Failure the whole send is abandoned, and any other code leaves that
			// field out and carries on. The two true arguments and the 0 are passed the same way
			// for all fifteen fields.
			CommandResponse fg = TlvCodec2.ReadField(values, ReaderMessages.MessageText32, ResourceKeys.LookupText276, true, true, 0, Session);
			if (fg.GetCode() == CommandResponse.ResultCode.Success)
			{
				text += fg.GetText();
			}
			else if (fg.GetCode() == CommandResponse.ResultCode.Failure)
			{
				return;
			}
			fg = TlvCodec2.ReadField(values, ReaderMessages.MessageText33, ResourceKeys.LookupText277, true, true, 0, Session);
			if (fg.GetCode() == CommandResponse.ResultCode.Success)
			{
				text += fg.GetText();
			}
			else if (fg.GetCode() == CommandResponse.ResultCode.Failure)
			{
				return;
			}
			fg = TlvCodec2.ReadField(values, ReaderMessages.MessageText34, ResourceKeys.LookupText278, true, true, 0, Session);
			if (fg.GetCode() == CommandResponse.ResultCode.Success)
			{
				text += fg.GetText();
			}
			else if (fg.GetCode() == CommandResponse.ResultCode.Failure)
			{
				return;
			}
			fg = TlvCodec2.ReadField(values, ReaderMessages.MessageText35, ResourceKeys.LookupText279, true, true, 0, Session);
			if (fg.GetCode() == CommandResponse.ResultCode.Success)
			{
				text += fg.GetText();
			}
			else if (fg.GetCode() == CommandResponse.ResultCode.Failure)
			{
				return;
			}
			fg = TlvCodec2.ReadField(values, ReaderMessages.MessageText36, ResourceKeys.LookupText280, true, true, 0, Session);
			if (fg.GetCode() == CommandResponse.ResultCode.Success)
			{
				text += fg.GetText();
			}
			else if (fg.GetCode() == CommandResponse.ResultCode.Failure)
			{
				return;
			}
			fg = TlvCodec2.ReadField(values, ReaderMessages.MessageText37, ResourceKeys.LookupText281, true, true, 0, Session);
			if (fg.GetCode() == CommandResponse.ResultCode.Success)
			{
				text += fg.GetText();
			}
			else if (fg.GetCode() == CommandResponse.ResultCode.Failure)
			{
				return;
			}
			fg = TlvCodec2.ReadField(values, ReaderMessages.MessageText38, ResourceKeys.LookupText282, true, true, 0, Session);
			if (fg.GetCode() == CommandResponse.ResultCode.Success)
			{
				text += fg.GetText();
			}
			else if (fg.GetCode() == CommandResponse.ResultCode.Failure)
			{
				return;
			}
			fg = TlvCodec2.ReadField(values, ReaderMessages.MessageText39, ResourceKeys.LookupText283, true, true, 0, Session);
			if (fg.GetCode() == CommandResponse.ResultCode.Success)
			{
				text += fg.GetText();
			}
			else if (fg.GetCode() == CommandResponse.ResultCode.Failure)
			{
				return;
			}
			fg = TlvCodec2.ReadField(values, ReaderMessages.MessageText40, ResourceKeys.LookupText284, true, true, 0, Session);
			if (fg.GetCode() == CommandResponse.ResultCode.Success)
			{
				text += fg.GetText();
			}
			else if (fg.GetCode() == CommandResponse.ResultCode.Failure)
			{
				return;
			}
			fg = TlvCodec2.ReadField(values, ReaderMessages.MessageText41, ResourceKeys.LookupText285, true, true, 0, Session);
			if (fg.GetCode() == CommandResponse.ResultCode.Success)
			{
				text += fg.GetText();
			}
			else if (fg.GetCode() == CommandResponse.ResultCode.Failure)
			{
				return;
			}
			fg = TlvCodec2.ReadField(values, ReaderMessages.MessageText42, ResourceKeys.LookupText286, true, true, 0, Session);
			if (fg.GetCode() == CommandResponse.ResultCode.Success)
			{
				text += fg.GetText();
			}
			else if (fg.GetCode() == CommandResponse.ResultCode.Failure)
			{
				return;
			}
			fg = TlvCodec2.ReadField(values, ReaderMessages.MessageText43, ResourceKeys.LookupText287, true, true, 0, Session);
			if (fg.GetCode() == CommandResponse.ResultCode.Success)
			{
				text += fg.GetText();
			}
			else if (fg.GetCode() == CommandResponse.ResultCode.Failure)
			{
				return;
			}
			fg = TlvCodec2.ReadField(values, ReaderMessages.MessageText44, ResourceKeys.LookupText288, true, true, 0, Session);
			if (fg.GetCode() == CommandResponse.ResultCode.Success)
			{
				text += fg.GetText();
			}
			else if (fg.GetCode() == CommandResponse.ResultCode.Failure)
			{
				return;
			}
			fg = TlvCodec2.ReadField(values, ReaderMessages.MessageText45, ResourceKeys.LookupText289, true, true, 0, Session);
			if (fg.GetCode() == CommandResponse.ResultCode.Success)
			{
				text += fg.GetText();
			}
			else if (fg.GetCode() == CommandResponse.ResultCode.Failure)
			{
				return;
			}
			fg = TlvCodec2.ReadField(values, ReaderMessages.MessageText46, ResourceKeys.LookupText445, true, true, 0, Session);
			if (fg.GetCode() == CommandResponse.ResultCode.Success)
			{
				text += fg.GetText();
			}
			else if (fg.GetCode() == CommandResponse.ResultCode.Failure)
			{
				return;
			}
			fg = TlvCodec2.ReadField(values, ReaderMessages.MessageText47, ResourceKeys.LookupText446, true, true, 0, Session);
			if (fg.GetCode() == CommandResponse.ResultCode.Success)
			{
				text += fg.GetText();
			}
			else if (fg.GetCode() == CommandResponse.ResultCode.Failure)
			{
				return;
			}
			// SameText against the empty string guards against sending an empty payload.
			if (StringUtil.SameText(text, string.Empty))
			{
				Session.Log(LogLevel.InvalidInput, string.Empty);
			}
			else
			{
				SendEncodedCommand(text);
			}
		}
	}

	/// <summary>
	/// Performs the ready checks without syncLock. SendEncodedCommand repeats them under the lock
	/// and also rejects non-hex payloads, so this method only filters out the empty string.
	/// </summary>
	internal void SendHexPayload(string payload)
	{
		Log(StringTable.fns(-1170955217));
		if (CanSend() && IsReady())
		{
			if (StringUtil.SameText(payload, string.Empty))
			{
				Session.Log(LogLevel.InvalidInput, string.Empty);
			}
			else
			{
				SendEncodedCommand(payload);
			}
		}
	}

	/// <summary>
	/// Requires four keys to be present. The first two values must be 1 to 63 characters long; the
	/// last two may be empty but must also be shorter than 64. The values are sent as
	/// length-prefixed UTF-8 hex inside a LookupText236 TLV, which is nested in a LookupText228
	/// TLV.
	/// </summary>
	internal void SendConfigRecord(Dictionary<string, string> values)
	{
		lock (syncLock)
		{
			if (!CanSend())
			{
				return;
			}
			if (!IsReady())
			{
				return;
			}
			// Presence is checked for all four keys before any length is checked, so a missing key
			// is reported ahead of a bad length.
			if (!values.ContainsKey(StringTable.fns(-1170950537)))
			{
				Session.Log(LogLevel.InvalidInput, StringTable.fns(-1170955194));
				return;
			}
			if (!values.ContainsKey(StringTable.fns(-1170950524)))
			{
				Session.Log(LogLevel.InvalidInput, StringTable.fns(-1170955163));
				return;
			}
			if (!values.ContainsKey(StringTable.fns(-1170950498)))
			{
				Session.Log(LogLevel.InvalidInput, StringTable.fns(-1170955123));
				return;
			}
			if (!values.ContainsKey(StringTable.fns(-1170950481)))
			{
				Session.Log(LogLevel.InvalidInput, StringTable.fns(-1170955096));
				return;
			}
			string text = StringUtil.Get(values, StringTable.fns(-1170950537));
			if (text.Length <= 0)
			{
				Session.Log(LogLevel.InvalidInput, StringTable.fns(-1170955081));
				return;
			}
			if (text.Length >= 64)
			{
				Session.Log(LogLevel.InvalidInput, StringTable.fns(-1170955081));
				return;
			}
			string text2 = StringUtil.Get(values, StringTable.fns(-1170950524));
			if (text2.Length <= 0)
			{
				Session.Log(LogLevel.InvalidInput, StringTable.fns(-1170954981));
				return;
			}
			if (text2.Length >= 64)
			{
				Session.Log(LogLevel.InvalidInput, StringTable.fns(-1170954981));
				return;
			}
			string text3 = StringUtil.Get(values, StringTable.fns(-1170950498));
			if (text3.Length >= 64)
			{
				Session.Log(LogLevel.InvalidInput, StringTable.fns(-1170954904));
				return;
			}
			string text4 = StringUtil.Get(values, StringTable.fns(-1170950481));
			if (text4.Length >= 64)
			{
				Session.Log(LogLevel.InvalidInput, StringTable.fns(-1170954838));
				return;
			}
			string text5 = string.Empty;
			string text6 = string.Empty;
			// The first length byte is the value length plus one and is followed by a fixed string
			// before the value's hex; for "AB" the byte is 3. The other three fields carry their
			// plain lengths.
			string text7 = text6 + TlvCodec2.ByteToHexString((byte)(text.Length + 1)) + StringTable.fns(-1170988750);
			text6 = text7 + TlvCodec2.Utf8StringToHex(text) + TlvCodec2.ByteToHexString((byte)text2.Length) + TlvCodec2.Utf8StringToHex(text2);
			text6 = text6 + TlvCodec2.ByteToHexString((byte)text3.Length) + TlvCodec2.Utf8StringToHex(text3);
			text6 = text6 + TlvCodec2.ByteToHexString((byte)text4.Length) + TlvCodec2.Utf8StringToHex(text4);
			// The payload is wrapped twice: the inner body goes into a LookupText236 TLV, and that
			// whole TLV goes into a LookupText228 TLV. Both lengths are taken as half the hex
			// length at that point.
			text5 = text5 + ResourceKeys.LookupText236 + TlvCodec2.EncodeLength(text6.Length / 2) + text6;
			text5 = ResourceKeys.LookupText228 + TlvCodec2.EncodeLength(text5.Length / 2) + text5;
			SendCount = 0;
			// Writes directly with command code eme and does not go through SendEncodedCommand, so
			// the outer tag is always LookupText228 here.
			CurrentMessage = new CommandMessage(CommandCodes.eme, DefaultFlag, Channel.Default, TlvCodec2.HexStringToBytes(text5));
			transport.WriteMessage(CurrentMessage);
		}
	}

	/// <summary>
	/// Validates a single TLV and sends it wrapped in a LookupText228 TLV. Only whitelisted tags
	/// with fixed lengths, and tags in the range 0xDF8400 to 0xDF847F, are accepted.
	/// </summary>
	internal void SendTlvRecord(string tlv)
	{
		// This method checks CanSend but not IsReady, unlike SendEncodedCommand.
		Log(StringTable.fns(-1170954772));
		lock (syncLock)
		{
			if (!CanSend())
			{
				return;
			}
			if (!TlvCodec2.IsValidHex(tlv))
			{
				Session.Log(LogLevel.InvalidInput, StringTable.fns(-1170953320));
				return;
			}
			// The input must decode to exactly one tag. More than one is only logged, while none
			// at all raises INVALID_TLV_FORMAT through NotifyError.
			Dictionary<string, string> dictionary = TlvParser.DecodeToTagMap(tlv);
			if (dictionary.Count > 1)
			{
				Session.Log(LogLevel.InvalidInput, StringTable.fns(-1170957814));
				return;
			}
			if (dictionary.Count == 0)
			{
				Session.NotifyError(ErrorCode.INVALID_TLV_FORMAT);
				return;
			}
			List<string> list = Enumerable.ToList(dictionary.Keys);
			list.Sort();
			string text = string.Empty;
			foreach (string item in list)
			{
				int num = 0;
				try
				{
					// A tag that fails to parse leaves num at 0, which lies outside the allowed
					// range below. Unless the tag is on the whitelist, it is therefore refused
					// with TAG_NOT_ALLOWED_TO_ACCESS.
					num = IntegerParser.ParseIntWithBase(item, 16);
				}
				catch (Exception)
				{
					Session.Log(LogLevel.InvalidInput, string.Empty);
				}
				// A whitelisted tag never reaches the range check below. Every path through this
				// block ends in continue or return, so whitelisted tags with no length rule, such
				// as LookupText236, are accepted as they are.
				if (StringUtil.SameText(item, StringTable.fns(-1170955275)) || StringUtil.SameText(item, StringTable.fns(-1170956274)) || StringUtil.SameText(item, StringTable.fns(-1170956261)) || StringUtil.SameText(item, StringTable.fns(-1170956268)) || StringUtil.SameText(item, StringTable.fns(-1170956255)) || StringUtil.SameText(item, StringTable.fns(-1170956230)) || StringUtil.SameText(item, StringTable.fns(-1170956233)) || StringUtil.SameText(item, ResourceKeys.LookupText236) || StringUtil.SameText(item, StringTable.fns(-1170956224)) || StringUtil.SameText(item, StringTable.fns(-1170956193)) || StringUtil.SameText(item, StringTable.fns(-1170956182)) || StringUtil.SameText(item, StringTable.fns(-1170956167)) || StringUtil.SameText(item, StringTable.fns(-1170956172)) || StringUtil.SameText(item, StringTable.fns(-1170956157)) || StringUtil.SameText(item, ResourceKeys.LookupText265) || StringUtil.SameText(item, ResourceKeys.LookupText266) || StringUtil.SameText(item, ResourceKeys.LookupText268) || StringUtil.SameText(item, StringTable.fns(-1170956124)) || StringUtil.SameText(item, StringTable.fns(-1170956109)) || StringUtil.SameText(item, StringTable.fns(-1170956082)) || StringUtil.SameText(item, StringTable.fns(-1170956067)))
				{
					string text2 = StringUtil.Get(dictionary, item);
					// The first four length checks fall through to the chain below when they pass.
					// None of its tags match there, so the item reaches the final LookupText268
					// test and continues.
					if (item.Equals(StringTable.fns(-1170955275), StringComparison.OrdinalIgnoreCase))
					{
						if (text2.Length != 12)
						{
							Session.Log(LogLevel.InvalidInput, StringTable.fns(-1170957793));
							return;
						}
					}
					else if (item.Equals(StringTable.fns(-1170956274), StringComparison.OrdinalIgnoreCase))
					{
						if (text2.Length != 4)
						{
							Session.Log(LogLevel.InvalidInput, StringTable.fns(-1170957752));
							return;
						}
					}
					else if (item.Equals(StringTable.fns(-1170956261), StringComparison.OrdinalIgnoreCase))
					{
						if (text2.Length != 4)
						{
							Session.Log(LogLevel.InvalidInput, StringTable.fns(-1170957723));
							return;
						}
					}
					else if (item.Equals(StringTable.fns(-1170956268), StringComparison.OrdinalIgnoreCase))
					{
						if (text2.Length != 2)
						{
							Session.Log(LogLevel.InvalidInput, StringTable.fns(-1170957666));
							return;
						}
					}
					else if (item.Equals(StringTable.fns(-1170956255), StringComparison.OrdinalIgnoreCase))
					{
						// This whitelisted tag is accepted with no length check at all.
						continue;
					}
					if (item.Equals(StringTable.fns(-1170956230), StringComparison.OrdinalIgnoreCase))
					{
						if (text2.Length != 30)
						{
							Session.Log(LogLevel.InvalidInput, StringTable.fns(-1170957621));
							return;
						}
						continue;
					}
					if (item.Equals(StringTable.fns(-1170956233), StringComparison.OrdinalIgnoreCase))
					{
						if (text2.Length != 16)
						{
							Session.Log(LogLevel.InvalidInput, StringTable.fns(-1170957593));
							return;
						}
						continue;
					}
					if (item.Equals(ResourceKeys.LookupText265, StringComparison.OrdinalIgnoreCase))
					{
						if (text2.Length != 2)
						{
							Session.Log(LogLevel.InvalidInput, StringTable.fns(-1170957552));
							return;
						}
						continue;
					}
					if (item.Equals(ResourceKeys.LookupText266, StringComparison.OrdinalIgnoreCase))
					{
						// LookupText266 is the only tag with two allowed lengths: 2 or 8
						// characters.
						if (text2.Length != 2 && text2.Length != 8)
						{
							Session.Log(LogLevel.InvalidInput, StringTable.fns(-1170957489));
							return;
						}
						continue;
					}
					// Rejects only a LookupText268 value whose length is not 2; any other tag that
					// gets this far continues.
					if (!item.Equals(ResourceKeys.LookupText268, StringComparison.OrdinalIgnoreCase) || text2.Length == 2)
					{
						continue;
					}
					Session.Log(LogLevel.InvalidInput, StringTable.fns(-1170957455));
					return;
				}
				// 14648320 to 14648447 is 0xDF8400 to 0xDF847F, so any 3-byte tag from DF8400 to
				// DF847F is allowed.
				if (num < 14648320 || num > 14648447)
				{
					Session.NotifyError(ErrorCode.TAG_NOT_ALLOWED_TO_ACCESS);
					return;
				}
			}
			string text3 = string.Empty;
			// The original tlv string is wrapped unchanged; the decoded map is used only for
			// validation.
			text3 = text3 + ResourceKeys.LookupText228 + TlvCodec2.EncodeLength(tlv.Length / 2) + tlv;
			SendCount = 0;
			CurrentMessage = new CommandMessage(CommandCodes.eme, DefaultFlag, Channel.Default, TlvCodec2.HexStringToBytes(text3));
			transport.WriteMessage(CurrentMessage);
		}
	}

	/// <summary>
	/// Shared by SendLimits, SendHexPayload, SendExtendedConfig and external callers. It decodes
	/// the TLV only to count its tags and picks the outer tag from that count.
	/// </summary>
	internal void SendEncodedCommand(string tlv)
	{
		lock (syncLock)
		{
			if (!CanSend())
			{
				return;
			}
			if (!IsReady())
			{
				return;
			}
			if (!TlvCodec2.IsValidHex(tlv))
			{
				Session.Log(LogLevel.InvalidInput, StringTable.fns(-1170953320));
				return;
			}
			string text = string.Empty;
			// More than one decoded tag selects LookupText229; one tag, or none, selects
			// LookupText228. Either way the length is half the hex length, so 12 hex characters
			// give 6.
			if (TlvParser.DecodeToTagMap(tlv).Count > 1)
			{
				text = text + ResourceKeys.LookupText229 + TlvCodec2.EncodeLength(tlv.Length / 2) + tlv;
			}
			else
			{
				text = text + ResourceKeys.LookupText228 + TlvCodec2.EncodeLength(tlv.Length / 2) + tlv;
			}
			SendCount = 0;
			CurrentMessage = new CommandMessage(CommandCodes.eme, DefaultFlag, Channel.Default, TlvCodec2.HexStringToBytes(text));
			transport.WriteMessage(CurrentMessage);
		}
	}

	/// <summary>
	/// Each of the four keys is optional, but any key that is present must pass its check, or the
	/// send is abandoned. The TLVs are appended in a fixed order: LookupText237, LookupText238,
	/// LookupText240, LookupText239.
	/// </summary>
	internal void SendExtendedConfig(Dictionary<string, string> values)
	{
		lock (syncLock)
		{
			if (!CanSend())
			{
				return;
			}
			if (!IsReady())
			{
				return;
			}
			// Starts empty; if none of the four keys is present it stays empty and only a log
			// entry results.
			string text = string.Empty;
			if (values.ContainsKey(StringTable.fns(-1170950468)))
			{
				string text2 = StringUtil.Get(values, StringTable.fns(-1170950468));
				if (text2.Length <= 0)
				{
					Session.Log(LogLevel.InvalidInput, StringTable.fns(-1170957396));
					return;
				}
				if (text2.Length >= 64)
				{
					Session.Log(LogLevel.InvalidInput, StringTable.fns(-1170957396));
					return;
				}
				// The string values are sent as UTF-8 hex; the 63-character limit is checked on
				// the string length.
				string text3 = TlvCodec2.Utf8StringToHex(StringUtil.Get(values, StringTable.fns(-1170950468)));
				text = text + ResourceKeys.LookupText237 + TlvCodec2.EncodeLength(text3.Length / 2) + text3;
			}
			// This key uses the same StringTable entry as the fourth required key of
			// SendConfigRecord.
			if (values.ContainsKey(StringTable.fns(-1170950481)))
			{
				string text4 = StringUtil.Get(values, StringTable.fns(-1170950481));
				if (text4.Length < 0)
				{
					Session.Log(LogLevel.InvalidInput, StringTable.fns(-1170957316));
					return;
				}
				if (text4.Length >= 64)
				{
					Session.Log(LogLevel.InvalidInput, StringTable.fns(-1170957316));
					return;
				}
				string text5 = TlvCodec2.Utf8StringToHex(StringUtil.Get(values, StringTable.fns(-1170950481)));
				text = text + ResourceKeys.LookupText238 + TlvCodec2.EncodeLength(text5.Length / 2) + text5;
			}
			if (values.ContainsKey(StringTable.fns(-1170950455)))
			{
				string text6 = StringUtil.Get(values, StringTable.fns(-1170950455));
				if (text6.Length <= 0)
				{
					Session.Log(LogLevel.InvalidInput, StringTable.fns(-1170958244));
					return;
				}
				if (text6.Length >= 64)
				{
					Session.Log(LogLevel.InvalidInput, StringTable.fns(-1170958244));
					return;
				}
				string text7 = TlvCodec2.Utf8StringToHex(StringUtil.Get(values, StringTable.fns(-1170950455)));
				text = text + ResourceKeys.LookupText240 + TlvCodec2.EncodeLength(text7.Length / 2) + text7;
			}
			if (values.ContainsKey(StringTable.fns(-1170950461)))
			{
				string text7 = StringUtil.Get(values, StringTable.fns(-1170950461));
				try
				{
					// Convert.ToInt32 parses a decimal string, so "abc" or an out-of-range number
					// throws and is caught below as invalid input.
					int num = Convert.ToInt32(text7);
					if (num < 0)
					{
						Session.Log(LogLevel.InvalidInput, StringTable.fns(-1170958163));
						return;
					}
					if (num >= 65536)
					{
						Session.Log(LogLevel.InvalidInput, StringTable.fns(-1170958163));
						return;
					}
					byte[] array = new byte[4];
					array[0] = (byte)(num >> 24 & 0xFF);
					array[1] = (byte)(num >> 16 & 0xFF);
					array[2] = (byte)(num >> 8 & 0xFF);
					array[3] = (byte)num;
					string text6 = TlvCodec2.ByteToHexString(array[3]) + TlvCodec2.ByteToHexString(array[2]) + TlvCodec2.ByteToHexString(array[1]) + TlvCodec2.ByteToHexString(array[0]);
					text = text + ResourceKeys.LookupText239 + TlvCodec2.EncodeLength(text6.Length / 2) + text6;
				}
				catch (Exception)
				{
					Session.Log(LogLevel.InvalidInput, StringTable.fns(-1170958073));
					return;
				}
			}
			if (text.Equals(string.Empty, StringComparison.OrdinalIgnoreCase))
			{
				Session.Log(LogLevel.InvalidInput, string.Empty);
			}
			else
			{
				SendEncodedCommand(text);
			}
		}
	}

	/// <summary>
	/// Checks CanSend but not IsReady. Both fields are required, and StringUtil.Get returning null
	/// is treated as a missing key, reported with MessageText06. The two TLVs are sent under
	/// command code eqm with no outer wrapping.
	/// </summary>
	internal void SendExtendedInfo(Dictionary<string, string> values)
	{
		lock (syncLock)
		{
			if (!CanSend())
			{
				return;
			}
			string text2 = FieldKeys.bop;
			string text3 = string.Empty;
			string text4 = StringUtil.Get(values, text2);
			if (text4 != null)
			{
				// An empty bop value is allowed and bypasses the hex check.
				if (!StringUtil.SameText(text4, string.Empty) && !TlvCodec2.IsValidHex(text4))
				{
					Session.Log(LogLevel.InvalidInput, ReaderMessages.MessageText07 + StringTable.fns(-1170988880) + text2);
					return;
				}
				// An empty value becomes the LookupText330 tag followed by a fixed string, the
				// same one used as the default selector in SendCommand. A non-empty value goes
				// through EncodeField, and a null result from it is rejected.
				string text5 = ((!StringUtil.SameText(text4, string.Empty)) ? TlvCodec2.EncodeField(text4, ResourceKeys.LookupText330) : (ResourceKeys.LookupText330 + StringTable.fns(-1170983963)));
				if (text5 != null)
				{
					text3 += text5;
				}
				else
				{
					Session.Log(LogLevel.InvalidInput, ReaderMessages.MessageText07 + StringTable.fns(-1170988880) + text2);
					return;
				}
			}
			else
			{
				Session.Log(LogLevel.InvalidInput, text2 + StringTable.fns(-1170988880) + ReaderMessages.MessageText06);
				return;
			}
			text2 = FieldKeys.boq;
			text4 = StringUtil.Get(values, text2);
			if (text4 != null)
			{
				// boq must be a hex string of exactly 8 characters, which is 4 bytes.
				if (!TlvCodec2.IsValidHex(text4) || StringUtil.GetLength(text4) != 8)
				{
					Session.Log(LogLevel.InvalidInput, ReaderMessages.MessageText07 + StringTable.fns(-1170988880) + text2);
					return;
				}
				string text6 = TlvCodec2.EncodeField(text4, ResourceKeys.LookupText406);
				if (text6 != null)
				{
					text3 += text6;
				}
				else
				{
					Session.Log(LogLevel.InvalidInput, ReaderMessages.MessageText07 + StringTable.fns(-1170988880) + text2);
					return;
				}
			}
			else
			{
				Session.Log(LogLevel.InvalidInput, text2 + StringTable.fns(-1170988880) + ReaderMessages.MessageText06);
				return;
			}
			SendCount = 0;
			CurrentMessage = new CommandMessage(CommandCodes.eqm, DefaultFlag, Channel.Default, TlvCodec2.HexStringToBytes(text3));
			transport.WriteMessage(CurrentMessage);
		}
	}

	/// <summary>
	/// Validates every slot before it replaces the shared slot state. It then stores the slots in
	/// parallel arrays ordered by ascending key and starts the transfer through SendEntryTriple.
	/// </summary>
	internal void LoadSlotTable(Dictionary<int, string[]> slots)
	{
		Log(StringTable.fns(-1170958048));
		lock (syncLock)
		{
			if (!CanSend())
			{
				return;
			}
			if (slots == null || slots.Count == 0)
			{
				Session.Log(LogLevel.InvalidInput, string.Empty);
				return;
			}
			List<string> list = new List<string>();
			List<string> list2 = new List<string>();
			List<string> list3 = new List<string>();
			List<int> list4 = Enumerable.ToList(slots.Keys);
			// Sorting the keys fixes the order of every parallel array: keys {5, 2} give
			// knownCodes [2, 5], and KeyNames, KeyValues and Entries follow the same order.
			list4.Sort();
			for (int i = 0; i < list4.Count; i++)
			{
				string[] array = slots[list4[i]];
				if (array == null || array.Length < 3)
				{
					Session.Log(LogLevel.InvalidInput, string.Empty);
					return;
				}
				// Only a slot whose first element equals the marker string may have more than
				// three elements; every other slot must have exactly three.
				if (!array[0].Equals(StringTable.fns(-1170958015), StringComparison.OrdinalIgnoreCase) && array.Length != 3)
				{
					Session.Log(LogLevel.InvalidInput, string.Empty);
					return;
				}
				for (int j = 0; j < array.Length; j++)
				{
					string text = array[j];
					if (text == null || text.Length == 0)
					{
						Session.Log(LogLevel.InvalidInput, string.Empty);
						return;
					}
				}
				// Each slot needs a name of 2 characters, a value of 14 characters and a hex third
				// element. Failing any check returns before EntryIndex, ChunkIndex, knownCodes,
				// KeyNames and KeyValues are replaced.
				if (array[0].Length != 2)
				{
					Session.Log(LogLevel.InvalidInput, string.Empty);
					return;
				}
				if (array[1].Length != 14)
				{
					Session.Log(LogLevel.InvalidInput, string.Empty);
					return;
				}
				if (!TlvCodec2.IsValidHex(array[2]))
				{
					Session.Log(LogLevel.InvalidInput, string.Empty);
					return;
				}
				list.Add(array[0]);
				list2.Add(array[1]);
				list3.Add(array[2]);
				if (array[0].Equals(StringTable.fns(-1170958015), StringComparison.OrdinalIgnoreCase))
				{
					Entries = new string[array.Length - 3];
					for (int k = 0; k < Entries.Length; k++)
					{
						if (!TlvCodec2.IsValidHex(array[k + 3]))
						{
							Session.Log(LogLevel.InvalidInput, string.Empty);
							return;
						}
						Entries[k] = array[k + 3];
					}
				}
			}
			// Both indexes restart at 0 for a new table, and StatusMessages is recreated empty.
			// All of this happens before SendEntryTriple is called.
			EntryIndex = 0;
			ChunkIndex = 0;
			knownCodes = new int[list3.Count];
			for (int l = 0; l < list4.Count; l++)
			{
				knownCodes[l] = list4[l];
			}
			KeyNames = new string[list.Count];
			for (int m = 0; m < list.Count; m++)
			{
				KeyNames[m] = list[m];
			}
			KeyValues = new string[list2.Count];
			for (int n = 0; n < list2.Count; n++)
			{
				KeyValues[n] = list2[n];
			}
			Entries = new string[list3.Count];
			for (int num = 0; num < list3.Count; num++)
			{
				Entries[num] = list3[num];
			}
			StatusMessages = new Dictionary<int, string>();
			SendEntryTriple();
			// isInitialized is set only after SendEntryTriple returns; SendSlotReset clears it
			// again.
			isInitialized = true;
		}
	}

	/// <summary>
	/// Checks CanSend but not IsReady. Data that is not hex is only logged.
	/// </summary>
	internal void SendSlotReset(string data)
	{
		Log(StringTable.fns(-1170957992));
		lock (syncLock)
		{
			if (!CanSend())
			{
				return;
			}
			if (!TlvCodec2.IsValidHex(data))
			{
				Session.Log(LogLevel.InvalidInput, string.Empty);
				return;
			}
			// Clears Entries before sending the LookupText114 TLV under command code eky, and
			// resets isInitialized after the write.
			Entries = null;
			string text = string.Empty;
			string text2 = data;
			text = text + ResourceKeys.LookupText114 + TlvCodec2.EncodeLength(text2.Length / 2) + text2;
			SendCount = 0;
			CurrentMessage = new CommandMessage(CommandCodes.eky, DefaultFlag, Channel.Default, TlvCodec2.HexStringToBytes(text));
			transport.WriteMessage(CurrentMessage);
			isInitialized = false;
		}
	}

	/// <summary>
	/// Sends under command code eov. The payload is one required top-level field (LookupText305),
	/// followed by one LookupText317 TLV for each key that starts with the entry prefix.
	/// </summary>
	internal void SendIndexedEntries(Dictionary<string, object> values)
	{
		Log(StringTable.fns(-1170957982));
		lock (syncLock)
		{
			if (!CanSend())
			{
				return;
			}
			if (!IsReady())
			{
				return;
			}
			string text = string.Empty;
			string text2 = string.Empty;
			if (values != null)
			{
				try
				{
					// The required top-level key is checked first, so no entry is encoded unless
					// it is present.
					if (!values.ContainsKey(StringTable.fns(-1170957961)))
					{
						Session.Log(LogLevel.InvalidInput, string.Empty);
						return;
					}
					object value = StringUtil.Get(values, StringTable.fns(-1170957961));
					if (value != null)
					{
						text2 = TlvCodec2.EncodeField(value, ResourceKeys.LookupText305);
						if (text2 != null)
						{
							text += text2;
						}
						else
						{
							Session.Log(LogLevel.InvalidInput, string.Empty);
							return;
						}
					}
					int num = 0;
					List<string> list = Enumerable.ToList(values.Keys);
					// List.Sort uses the default string comparer, so a key ending in "10" sorts
					// before one ending in "2" and is encoded first.
					list.Sort();
					foreach (string item in list)
					{
						if (!item.StartsWith(StringTable.fns(-1170989783)))
						{
							continue;
						}
						num++;
						// Each prefixed key must hold a nested Dictionary<string, object>. A
						// failed cast throws and lands in the catch below.
						Dictionary<string, object> dictionary = (Dictionary<string, object>)StringUtil.Get(values, item);
						if (!dictionary.ContainsKey(StringTable.fns(-1170989786)))
						{
							Session.Log(LogLevel.InvalidInput, string.Empty);
							return;
						}
						text2 = string.Empty;
						string text3 = string.Empty;
						// The number after the first 8 characters of the key becomes a zero-based
						// index: a suffix of "3" is encoded as 2 under LookupText303.
						value = Convert.ToInt32(item.Substring(8)) - 1;
						if (value != null)
						{
							text3 = TlvCodec2.EncodeField(value, ResourceKeys.LookupText303);
							if (text3 != null)
							{
								text2 += text3;
							}
							else
							{
								Session.Log(LogLevel.InvalidInput, string.Empty);
								return;
							}
						}
						// Inside each entry, LookupText304 is required, while LookupText306 and
						// LookupText307 are added only when their keys give a non-null value.
						value = StringUtil.Get(dictionary, StringTable.fns(-1170989786));
						if (value != null)
						{
							text3 = TlvCodec2.EncodeField(value, ResourceKeys.LookupText304);
							if (text3 != null)
							{
								text2 += text3;
							}
							else
							{
								Session.Log(LogLevel.InvalidInput, string.Empty);
								return;
							}
						}
						value = StringUtil.Get(dictionary, StringTable.fns(-1170957948));
						if (value != null)
						{
							text3 = TlvCodec2.EncodeField(value, ResourceKeys.LookupText306);
							if (text3 != null)
							{
								text2 += text3;
							}
							else
							{
								Session.Log(LogLevel.InvalidInput, string.Empty);
								return;
							}
						}
						value = StringUtil.Get(dictionary, StringTable.fns(-1170957910));
						if (value != null)
						{
							text3 = TlvCodec2.EncodeField(value, ResourceKeys.LookupText307);
							if (text3 != null)
							{
								text2 += text3;
							}
							else
							{
								Session.Log(LogLevel.InvalidInput, string.Empty);
								return;
							}
						}
						// Each entry's fields are nested in their own LookupText317 TLV, whose
						// length is half the hex length of those fields.
						text += ResourceKeys.LookupText317 + TlvCodec2.EncodeLength(text2.Length / 2) + text2;
					}
					// At least one prefixed entry is required; a dictionary that has only the
					// top-level field is rejected.
					if (num == 0)
					{
						Session.Log(LogLevel.InvalidInput, string.Empty);
						return;
					}
				}
				catch (Exception)
				{
				}
			}
			SendCount = 0;
			CurrentMessage = new CommandMessage(CommandCodes.eov, DefaultFlag, Channel.Default, TlvCodec2.HexStringToBytes(text));
			transport.WriteMessage(CurrentMessage);
		}
	}

	/// <summary>
	/// Sends command code epk with no payload, after the usual ready checks.
	/// </summary>
	internal void SendStatusQuery()
	{
		lock (syncLock)
		{
			if (!CanSend())
			{
				return;
			}
			if (!IsReady())
			{
				return;
			}
			SendCount = 0;
			CurrentMessage = new CommandMessage(CommandCodes.epk, DefaultFlag, Channel.Default, null);
			transport.WriteMessage(CurrentMessage);
		}
	}

	/// <summary>
	/// Sends command code erg with no payload.
	/// </summary>
	internal void SendFlushRequest()
	{
		lock (syncLock)
		{
			if (!CanSend())
			{
				return;
			}
			if (!IsReady())
			{
				return;
			}
			SendCount = 0;
			CurrentMessage = new CommandMessage(CommandCodes.erg, DefaultFlag, Channel.Default, null);
			transport.WriteMessage(CurrentMessage);
		}
	}

	/// <summary>
	/// Wraps data in a LookupText235 TLV under command code eri. The data is used as given, with no
	/// hex check, and the length is half its character count.
	/// </summary>
	internal void SendHexCommand(string data)
	{
		lock (syncLock)
		{
			if (!CanSend())
			{
				return;
			}
			if (!IsReady())
			{
				return;
			}
			string text = string.Empty;
			string text2 = data;
			text = text + ResourceKeys.LookupText235 + TlvCodec2.EncodeLength(text2.Length / 2) + text2;
			SendCount = 0;
			CurrentMessage = new CommandMessage(CommandCodes.eri, DefaultFlag, Channel.Default, TlvCodec2.HexStringToBytes(text));
			transport.WriteMessage(CurrentMessage);
		}
	}

	/// <summary>
	/// Wraps data in a LookupText37 TLV under command code erk, with the same length rule as
	/// SendHexCommand and no hex check.
	/// </summary>
	internal void SendAckCommand(string data)
	{
		lock (syncLock)
		{
			if (!CanSend())
			{
				return;
			}
			if (!IsReady())
			{
				return;
			}
			string text = string.Empty;
			string text2 = data;
			text = text + ResourceKeys.LookupText37 + TlvCodec2.EncodeLength(text2.Length / 2) + text2;
			SendCount = 0;
			CurrentMessage = new CommandMessage(CommandCodes.erk, DefaultFlag, Channel.Default, TlvCodec2.HexStringToBytes(text));
			transport.WriteMessage(CurrentMessage);
		}
	}

	/// <summary>
	/// Treats the whole hex string as the message bytes through the one-argument CommandMessage
	/// constructor, with no command code or TLV wrapping added.
	/// </summary>
	private void SendRawBytes(string hex)
	{
		lock (syncLock)
		{
			if (!CanSend())
			{
				return;
			}
			if (!IsReady())
			{
				return;
			}
			SendCount = 0;
			CurrentMessage = new CommandMessage(TlvCodec2.HexStringToBytes(hex));
			transport.WriteMessage(CurrentMessage);
		}
	}

	/// <summary>
	/// This method checks the transport and the session directly instead of calling CanSend and
	/// IsReady. When the session check fails, Session.ReportNotConnected is called and nothing is sent.
	/// </summary>
	internal void SendCommandWithData(CommandType type, string data)
	{
		lock (syncLock)
		{
			if (transport == null)
			{
				Session.Log(LogLevel.NotConnected, string.Empty);
				return;
			}
			if (!Session.IsConnected())
			{
				Session.ReportNotConnected();
				return;
			}
			string text = string.Empty;
			// This fixed string is the selector for any CommandType not listed below; Type1 to
			// Type13 each map to their own fixed string.
			string text2 = StringTable.fns(-1170983963);
			if (type == CommandType.Type1)
			{
				text2 = StringTable.fns(-1170988750);
			}
			else if (type == CommandType.Type2)
			{
				text2 = StringTable.fns(-1170977996);
			}
			else if (type == CommandType.Type3)
			{
				text2 = StringTable.fns(-1170991850);
			}
			else if (type == CommandType.Type4)
			{
				text2 = StringTable.fns(-1170977969);
			}
			else if (type == CommandType.Type5)
			{
				text2 = StringTable.fns(-1170977978);
			}
			else if (type == CommandType.Type6)
			{
				text2 = StringTable.fns(-1170977967);
			}
			else if (type == CommandType.Type7)
			{
				text2 = StringTable.fns(-1170977944);
			}
			else if (type == CommandType.Type8)
			{
				text2 = StringTable.fns(-1170957901);
			}
			else if (type == CommandType.Type9)
			{
				text2 = StringTable.fns(-1170957878);
			}
			else if (type == CommandType.Type10)
			{
				text2 = StringTable.fns(-1170957883);
			}
			else if (type == CommandType.Type11)
			{
				text2 = StringTable.fns(-1170957860);
			}
			else if (type == CommandType.Type12)
			{
				text2 = StringTable.fns(-1170957865);
			}
			else if (type == CommandType.Type13)
			{
				text2 = StringTable.fns(-1170957842);
			}
			// Builds two TLVs in order: LookupText200 carries the selector and LookupText201
			// carries the caller's data. Both lengths are half the hex length.
			text = text + ResourceKeys.LookupText200 + TlvCodec2.EncodeLength(text2.Length / 2) + text2;
			text = text + ResourceKeys.LookupText201 + TlvCodec2.EncodeLength(data.Length / 2) + data;
			SendCount = 0;
			CurrentMessage = new CommandMessage(CommandCodes.enk, DefaultFlag, Channel.Default, TlvCodec2.HexStringToBytes(text));
			transport.WriteMessage(CurrentMessage);
		}
	}

	/// <summary>
	/// Uses the same transport and session checks and the same type-to-selector mapping as
	/// SendCommandWithData. The data TLV is replaced by a LookupText203 TLV holding the default
	/// fixed string.
	/// </summary>
	internal void SendCommand(CommandType type)
	{
		lock (syncLock)
		{
			if (transport == null)
			{
				Session.Log(LogLevel.NotConnected, string.Empty);
				return;
			}
			if (!Session.IsConnected())
			{
				Session.ReportNotConnected();
				return;
			}
			string text2 = string.Empty;
			string text3 = StringTable.fns(-1170983963);
			if (type == CommandType.Type1)
			{
				text3 = StringTable.fns(-1170988750);
			}
			else if (type == CommandType.Type2)
			{
				text3 = StringTable.fns(-1170977996);
			}
			else if (type == CommandType.Type3)
			{
				text3 = StringTable.fns(-1170991850);
			}
			else if (type == CommandType.Type4)
			{
				text3 = StringTable.fns(-1170977969);
			}
			else if (type == CommandType.Type5)
			{
				text3 = StringTable.fns(-1170977978);
			}
			else if (type == CommandType.Type6)
			{
				text3 = StringTable.fns(-1170977967);
			}
			else if (type == CommandType.Type7)
			{
				text3 = StringTable.fns(-1170977944);
			}
			else if (type == CommandType.Type8)
			{
				text3 = StringTable.fns(-1170957901);
			}
			else if (type == CommandType.Type9)
			{
				text3 = StringTable.fns(-1170957878);
			}
			else if (type == CommandType.Type10)
			{
				text3 = StringTable.fns(-1170957883);
			}
			else if (type == CommandType.Type11)
			{
				text3 = StringTable.fns(-1170957860);
			}
			else if (type == CommandType.Type12)
			{
				text3 = StringTable.fns(-1170957865);
			}
			else if (type == CommandType.Type13)
			{
				text3 = StringTable.fns(-1170957842);
			}
			text2 = text2 + ResourceKeys.LookupText200 + TlvCodec2.EncodeLength(text3.Length / 2) + text3;
			string text4 = StringTable.fns(-1170983963);
			text2 = text2 + ResourceKeys.LookupText203 + TlvCodec2.EncodeLength(text4.Length / 2) + text4;
			SendCount = 0;
			CurrentMessage = new CommandMessage(CommandCodes.enk, DefaultFlag, Channel.Default, TlvCodec2.HexStringToBytes(text2));
			transport.WriteMessage(CurrentMessage);
		}
	}

	/// <summary>
	/// Encodes the int amount through EncodeField under LookupText428. A null result is logged and
	/// nothing is sent; otherwise the TLV goes out under command code erm.
	/// </summary>
	internal void SendAmount2(int amount)
	{
		lock (syncLock)
		{
			if (!CanSend())
			{
				return;
			}
			if (!IsReady())
			{
				return;
			}
			string text = string.Empty;
			string text2 = string.Empty;
			text2 = TlvCodec2.EncodeField(amount, ResourceKeys.LookupText428);
			if (text2 != null)
			{
				text += text2;
			}
			else
			{
				Session.Log(LogLevel.InvalidInput, string.Empty);
				return;
			}
			SendCount = 0;
			CurrentMessage = new CommandMessage(CommandCodes.erm, DefaultFlag, Channel.Default, TlvCodec2.HexStringToBytes(text));
			transport.WriteMessage(CurrentMessage);
		}
	}

	/// <summary>
	/// Sends command code ero with no payload.
	/// </summary>
	internal void SendCancelRequest2()
	{
		lock (syncLock)
		{
			if (!CanSend())
			{
				return;
			}
			if (!IsReady())
			{
				return;
			}
			SendCount = 0;
			CurrentMessage = new CommandMessage(CommandCodes.ero, DefaultFlag, Channel.Default, null);
			transport.WriteMessage(CurrentMessage);
		}
	}

	/// <summary>
	/// Sends command code esc with no payload.
	/// </summary>
	internal void SendCloseCommand()
	{
		lock (syncLock)
		{
			if (!CanSend())
			{
				return;
			}
			if (!IsReady())
			{
				return;
			}
			SendCount = 0;
			CurrentMessage = new CommandMessage(CommandCodes.esc, DefaultFlag, Channel.Default, null);
			transport.WriteMessage(CurrentMessage);
		}
	}

	/// <summary>
	/// Each Run method creates a new helper object with Session, this controller and transport, and
	/// returns what that helper does. None of them takes syncLock or checks readiness here.
	/// </summary>
	internal void RunComputerOperation(string first, string second)
	{
		new TwoPartMessageSender(Session, this, transport).SendMessage(first, second);
	}

	internal void RunLineOperation(string line)
	{
		new LineCommand(Session, this, transport).DisplayLine(line);
	}

	internal void RunAmountOperation(string first, string second, string third)
	{
		new AmountCommand(Session, this, transport).SendAmount(first, second, third);
	}

	internal void RunSignOperation(string first, string second)
	{
		new SignCommand(Session, this, transport).SendSignedValue(first, second);
	}
}
