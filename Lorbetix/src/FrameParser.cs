/*
 * Decodes one card-read frame from a payment device into string fields, choosing a layout by the
 * frame's first byte. Bytes 22, 84, 54 and 28 select unencrypted layouts, either at fixed offsets
 * or driven by a presence bitmap. Byte 96 selects an encrypted frame that is decrypted,
 * checksum-verified and then walked by a 16-bit flag word. All parsing happens in the constructor;
 * on a short or malformed frame it calls terminal.StartErrorRequest with a communication error and
 * returns, keeping whatever fields were already set. ToDictionary then exports the fields under
 * numeric string keys.
 */
using System;
using System.Collections.Generic;
using ByteDecoder = MessageCodec;

/// <summary>
/// Each instance holds the result of one parse, and its fields are written only by the constructor.
/// </summary>
internal sealed class FrameParser
{
	/// <summary>
	/// Every field starts as an empty string, so a value that a layout does not carry is exported
	/// as "" rather than null.
	/// </summary>
	private string formatId = string.Empty;

	/// <summary>
	/// Built from leading digits, zero filler and trailing digits, so its length matches the
	/// declared PAN length whenever that length exceeds the digits actually sent.
	/// </summary>
	private string maskedPan = string.Empty;

	private string additionalData = string.Empty;

	private string expiryDate = string.Empty;

	private string cardholderName = string.Empty;

	private string ksn = string.Empty;

	private string serviceCode = string.Empty;

	/// <summary>
	/// Track lengths are decimal strings of a single length byte, not hex.
	/// </summary>
	private string track1Length = string.Empty;

	private string track2Length = string.Empty;

	private string track3Length = string.Empty;

	/// <summary>
	/// Combined hex block used by layouts 22, 54 and 28; layouts 84 and 96 fill the per-track
	/// fields below instead.
	/// </summary>
	private string encryptedTracks = string.Empty;

	private string encryptedTrack1 = string.Empty;

	private string encryptedTrack2 = string.Empty;

	private string encryptedTrack3 = string.Empty;

	/// <summary>
	/// Full 26-byte name text, set only by layout 22; there cardholderName keeps just the part
	/// before the first space.
	/// </summary>
	private string rawName = string.Empty;

	private string trackStatus1 = string.Empty;

	private string trackStatus2 = string.Empty;

	private string trackStatus3 = string.Empty;

	private string randomNumber = string.Empty;

	private string extendedKsn = string.Empty;

	/// <summary>
	/// These descriptive strings are set only from the config word of a 96 frame whose flag 0x8000
	/// is present.
	/// </summary>
	private string encryptionAlgorithm = string.Empty;

	private string cipherMode = string.Empty;

	private string macType = string.Empty;

	private string hashAlgorithm = string.Empty;

	private string signatureAlgorithm = string.Empty;

	private string batteryStatus = string.Empty;

	/// <summary>
	/// Decimal value of the second byte of a 96 frame.
	/// </summary>
	private string statusByte = string.Empty;

	/// <summary>
	/// Exported by ToDictionary only when non-null and non-empty.
	/// </summary>
	private string optionalValue1 = string.Empty;

	private string optionalValue2 = string.Empty;

	internal FrameParser(byte[] data, PaymentTerminal terminal)
	{
		// An empty array is reported before any index is read, so data[0] below is always in
		// range.
		if (data.Length == 0)
		{
			terminal.StartErrorRequest(DeviceError.COMM_ERROR, Messages.eft);
			return;
		}
		if (data[0] == 22)
		{
			// 108 bytes covers format, PAN length, 2+2 PAN bytes, 2 expiry bytes, 26 name bytes at
			// 8, KSN at 34 and 64 track bytes at 44..107.
			if (!HasBytes(data, 0, 108))
			{
				terminal.StartErrorRequest(DeviceError.COMM_ERROR, Messages.eft);
				return;
			}
			// Stored in decimal ("22"), while layouts 84 and 54 store the hex form of the same
			// byte.
			this.formatId = string.Concat(data[0] & 255);
			int panLength = data[1] & 255;
			byte[] field = new byte[2];
			Array.Copy(data, 2, field, 0, field.Length);
			// The Replace call removes the text returned by StringTable.fns from the BitConverter
			// hex dump; every hex field below uses the same pattern.
			string panStart = BitConverter.ToString(field).Replace(StringTable.fns(-1170978182), string.Empty);
			field = new byte[2];
			Array.Copy(data, 4, field, 0, field.Length);
			string panEnd = BitConverter.ToString(field).Replace(StringTable.fns(-1170978182), string.Empty);
			this.maskedPan = panStart;
			// Two-byte start and end give four hex digits each, so a declared length of 16 inserts
			// 8 zeros: "4111" + "00000000" + "1111". If the declared length is 8 or less, no
			// filler is added.
			for (int i = 0; i < panLength - panStart.Length - panEnd.Length; i++)
			{
				this.maskedPan = string.Concat(this.maskedPan, "0");
			}
			this.maskedPan = string.Concat(this.maskedPan, panEnd);
			field = new byte[2];
			Array.Copy(data, 6, field, 0, field.Length);
			this.expiryDate = BitConverter.ToString(field).Replace(StringTable.fns(-1170978182), string.Empty);
			field = new byte[26];
			Array.Copy(data, 8, field, 0, field.Length);
			this.rawName = ByteDecoder.ToText(field);
			// cardholderName takes only the text before the first space; with no space, it takes
			// the whole decoded name.
			int spaceIndex = this.rawName.IndexOf(" ");
			if (spaceIndex <= -1)
			{
				this.cardholderName = this.rawName;
			}
			else
			{
				this.cardholderName = this.rawName.Substring(0, spaceIndex);
			}
			field = new byte[10];
			Array.Copy(data, 34, field, 0, field.Length);
			this.ksn = BitConverter.ToString(field).Replace(StringTable.fns(-1170978182), string.Empty);
			field = new byte[64];
			Array.Copy(data, 44, field, 0, field.Length);
			this.encryptedTracks = BitConverter.ToString(field).Replace(StringTable.fns(-1170978182), string.Empty);
		}
		else if (data[0] == 84)
		{
			// Byte 84 yields "54" here. It is set before the length check, so it survives a
			// short-frame error.
			this.formatId = BitConverter.ToString(new byte[] { data[0] }).Replace(StringTable.fns(-1170978182), string.Empty) ?? string.Empty;
			if (!HasBytes(data, 0, 3))
			{
				terminal.StartErrorRequest(DeviceError.COMM_ERROR, Messages.eft);
				return;
			}
			byte presence = data[2];
			// Each bit of data[2] adds its field's size to the required length. With all eight
			// bits set this is 3+6+2+26+10+2+64+24+56 = 193; with only 0x80 set it is 9.
			int required = 3
				+ ((presence & 128) != 0 ? 6 : 0)
				+ ((presence & 64) != 0 ? 2 : 0)
				+ ((presence & 32) != 0 ? 26 : 0)
				+ ((presence & 16) != 0 ? 10 : 0)
				+ ((presence & 8) != 0 ? 2 : 0)
				+ ((presence & 4) != 0 ? 64 : 0)
				+ ((presence & 2) != 0 ? 24 : 0)
				+ ((presence & 1) != 0 ? 56 : 0);
			if (!HasBytes(data, 0, required))
			{
				terminal.StartErrorRequest(DeviceError.COMM_ERROR, Messages.eft);
				return;
			}
			// Fields follow the three header bytes in bit order from 0x80 down to 0x01, and each
			// present field advances offset by its size. data[1] is not read in this layout.
			int offset = 3;
			byte[] field;
			if ((presence & 128) != 0)
			{
				// PAN block is 6 bytes: one length byte, three start bytes and two end bytes. Six
				// start digits plus four end digits leave 6 zeros of filler for a declared length
				// of 16.
				int panLength = data[offset] & 255;
				offset++;
				field = new byte[3];
				Array.Copy(data, offset, field, 0, field.Length);
				string panStart = BitConverter.ToString(field).Replace(StringTable.fns(-1170978182), string.Empty);
				offset = offset + field.Length;
				field = new byte[2];
				Array.Copy(data, offset, field, 0, field.Length);
				string panEnd = BitConverter.ToString(field).Replace(StringTable.fns(-1170978182), string.Empty);
				this.maskedPan = panStart;
				for (int i = 0; i < panLength - panStart.Length - panEnd.Length; i++)
				{
					this.maskedPan = string.Concat(this.maskedPan, "0");
				}
				this.maskedPan = string.Concat(this.maskedPan, panEnd);
				offset = offset + field.Length;
			}
			if ((presence & 64) != 0)
			{
				field = new byte[2];
				Array.Copy(data, offset, field, 0, field.Length);
				this.expiryDate = BitConverter.ToString(field).Replace(StringTable.fns(-1170978182), string.Empty);
				offset = offset + field.Length;
			}
			if ((presence & 32) != 0)
			{
				field = new byte[26];
				Array.Copy(data, offset, field, 0, field.Length);
				this.cardholderName = ByteDecoder.ToText(field);
				offset = offset + field.Length;
			}
			if ((presence & 16) != 0)
			{
				field = new byte[10];
				Array.Copy(data, offset, field, 0, field.Length);
				this.ksn = BitConverter.ToString(field).Replace(StringTable.fns(-1170978182), string.Empty);
				offset = offset + field.Length;
			}
			if ((presence & 8) != 0)
			{
				field = new byte[2];
				Array.Copy(data, offset, field, 0, field.Length);
				// Two bytes give four hex digits, and Substring(1) drops the first one, e.g.
				// "0201" becomes "201".
				this.serviceCode = BitConverter.ToString(field).Replace(StringTable.fns(-1170978182), string.Empty).Substring(1);
				offset = offset + field.Length;
			}
			if ((presence & 4) != 0)
			{
				field = new byte[64];
				Array.Copy(data, offset, field, 0, field.Length);
				this.encryptedTrack1 = BitConverter.ToString(field).Replace(StringTable.fns(-1170978182), string.Empty);
				offset = offset + field.Length;
			}
			if ((presence & 2) != 0)
			{
				field = new byte[24];
				Array.Copy(data, offset, field, 0, field.Length);
				this.encryptedTrack2 = BitConverter.ToString(field).Replace(StringTable.fns(-1170978182), string.Empty);
				offset = offset + field.Length;
			}
			if ((presence & 1) != 0)
			{
				field = new byte[56];
				Array.Copy(data, offset, field, 0, field.Length);
				this.encryptedTrack3 = BitConverter.ToString(field).Replace(StringTable.fns(-1170978182), string.Empty);
				offset = offset + field.Length;
			}
		}
		else if (data[0] == 54)
		{
			// 167 is the 47 header bytes (format, PAN, expiry, name, KSN and two length bytes)
			// plus 120 track bytes.
			if (!HasBytes(data, 0, 167))
			{
				terminal.StartErrorRequest(DeviceError.COMM_ERROR, Messages.eft);
				return;
			}
			this.formatId = BitConverter.ToString(new byte[] { data[0] }).Replace(StringTable.fns(-1170978182), string.Empty) ?? string.Empty;
			int panLength = data[1] & 255;
			byte[] field = new byte[3];
			Array.Copy(data, 2, field, 0, field.Length);
			string panStart = BitConverter.ToString(field).Replace(StringTable.fns(-1170978182), string.Empty);
			field = new byte[2];
			Array.Copy(data, 5, field, 0, field.Length);
			string panEnd = BitConverter.ToString(field).Replace(StringTable.fns(-1170978182), string.Empty);
			this.maskedPan = panStart;
			for (int j = 0; j < panLength - panStart.Length - panEnd.Length; j++)
			{
				this.maskedPan = string.Concat(this.maskedPan, "0");
			}
			this.maskedPan = string.Concat(this.maskedPan, panEnd);
			field = new byte[2];
			Array.Copy(data, 7, field, 0, field.Length);
			this.expiryDate = BitConverter.ToString(field).Replace(StringTable.fns(-1170978182), string.Empty);
			field = new byte[26];
			Array.Copy(data, 9, field, 0, field.Length);
			this.cardholderName = ByteDecoder.ToText(field);
			field = new byte[10];
			Array.Copy(data, 35, field, 0, field.Length);
			this.ksn = BitConverter.ToString(field).Replace(StringTable.fns(-1170978182), string.Empty);
			// A length byte of 255 is treated as zero.
			int firstLength = data[45] == 255 ? 0 : data[45] & 255;
			int secondLength = data[46] == 255 ? 0 : data[46] & 255;
			this.track1Length = string.Concat(firstLength);
			this.track2Length = string.Concat(secondLength);
			field = new byte[120];
			Array.Copy(data, 47, field, 0, field.Length);
			this.encryptedTracks = BitConverter.ToString(field).Replace(StringTable.fns(-1170978182), string.Empty);
		}
		else if (data[0] != 28)
		{
			// Byte 28 is handled by the final else. Inside this branch only 96 is parsed, so any
			// other first byte leaves every field empty and reports no error.
			if (data[0] == 96)
			{
				// Eight bytes cover the header up to and including the flag word at indices 5 and
				// 6.
				if (!HasBytes(data, 0, 8))
				{
					terminal.StartErrorRequest(DeviceError.COMM_ERROR, Messages.eft);
					return;
				}
				// Takes the first two hex characters of the dump, which is the hex of data[0],
				// i.e. "60".
				this.formatId = BitConverter.ToString(data).Replace(StringTable.fns(-1170978182), string.Empty).Substring(0, 2) ?? string.Empty;
				this.statusByte = string.Concat(data[1] & 255);
				// Big-endian flag word from bytes 5 and 6; bytes 2 to 4 are not read here.
				int flags = ((data[5] & 255) << 8) | data[6] & 255;
				// Ciphertext starts at index 7 and has data.Length - 8 bytes, so it spans indices
				// 7 through Length-2.
				byte[] cipherText = new byte[data.Length - 8];
				Array.Copy(data, 7, cipherText, 0, cipherText.Length);
				byte[] plain = new byte[cipherText.Length];
				// The out parameter replaces the array allocated above. A null or empty result is
				// reported as a communication error.
				RetailMacCipher.DecryptWithTripleDes(cipherText, ByteDecoder.ParseHex(StringTable.fns(-1170939473)), out plain);
				if (plain == null || plain.Length == 0)
				{
					terminal.StartErrorRequest(DeviceError.COMM_ERROR, Messages.eft);
					return;
				}
				// Each byte from index 8 on is XORed with the ciphertext byte eight positions
				// earlier, which matches CBC chaining over 8-byte blocks. The first block gets no
				// XOR.
				for (int k = 8; k < plain.Length; k++)
				{
					plain[k] = (byte)(plain[k] ^ cipherText[k - 8]);
				}
				// The last decrypted byte must equal ChecksumCalculator.Compute over all preceding
				// bytes, or the frame is rejected.
				byte[] body = new byte[plain.Length - 1];
				Array.Copy(plain, 0, body, 0, body.Length);
				if (ChecksumCalculator.Compute(body) != plain[plain.Length - 1])
				{
					terminal.StartErrorRequest(DeviceError.COMM_ERROR, Messages.eft);
					return;
				}
				// Offsets now index the decrypted buffer. Each flagged block is bounds-checked
				// before any read, so a truncated body stops with an error instead of throwing.
				int offset = 0;
				byte[] field;
				if ((flags & 32768) != 0)
				{
					if (!HasBytes(plain, offset, 2))
					{
						terminal.StartErrorRequest(DeviceError.COMM_ERROR, Messages.eft);
						return;
					}
					// Config word layout: bits 15-13 algorithm, bit 12 CBC/CTR, bits 11-10 MAC,
					// bits 9-7 hash, bits 6-5 signature, bit 4 battery. Example: 0x2000 gives
					// AES128, CBC, Default, None, NONE, not charging.
					int config = ((plain[offset] & 255) << 8) | plain[offset + 1] & 255;
					offset = offset + 2;
					int algorithm = config >> 13 & 7;
					// Algorithm codes 4 to 7 match no branch and leave encryptionAlgorithm empty;
					// the other decoders below likewise leave a field empty for unmatched codes.
					if (algorithm == 0)
					{
						this.encryptionAlgorithm = "Triple DES";
					}
					else if (algorithm == 1)
					{
						this.encryptionAlgorithm = "AES128";
					}
					else if (algorithm == 2)
					{
						this.encryptionAlgorithm = "AES192";
					}
					else if (algorithm == 3)
					{
						this.encryptionAlgorithm = "AES256";
					}
					if ((config & 4096) == 0)
					{
						this.cipherMode = "CBC";
					}
					else
					{
						this.cipherMode = "CTR";
					}
					int macMode = config >> 10 & 3;
					if (macMode == 0)
					{
						this.macType = "Default";
					}
					else if (macMode == 1)
					{
						this.macType = "CMAC";
					}
					else if (macMode == 2)
					{
						this.macType = "GMAC";
					}
					int hashMode = config >> 7 & 7;
					if (hashMode == 0)
					{
						this.hashAlgorithm = "None";
					}
					else if (hashMode == 1)
					{
						this.hashAlgorithm = "SHA1";
					}
					else if (hashMode == 2)
					{
						this.hashAlgorithm = "SHA-256";
					}
					else if (hashMode == 3)
					{
						this.hashAlgorithm = "SHA-512";
					}
					int signatureMode = config >> 5 & 3;
					if (signatureMode == 0)
					{
						this.signatureAlgorithm = "NONE";
					}
					else if (signatureMode == 1)
					{
						this.signatureAlgorithm = "ECDSA";
					}
					else if (signatureMode == 2)
					{
						this.signatureAlgorithm = "RSA";
					}
					if ((config & 16) == 0)
					{
						this.batteryStatus = "Battery not charging";
					}
					else
					{
						this.batteryStatus = "Battery charging";
					}
				}
				if ((flags & 16384) != 0)
				{
					if (!HasBytes(plain, offset, 6))
					{
						terminal.StartErrorRequest(DeviceError.COMM_ERROR, Messages.eft);
						return;
					}
					// Six bytes: length, three start bytes, two end bytes.
					int panLength = plain[offset] & 255;
					field = new byte[3];
					Array.Copy(plain, offset + 1, field, 0, field.Length);
					string panStart = BitConverter.ToString(field).Replace(StringTable.fns(-1170978182), string.Empty);
					// A start ending in FF keeps only its first four digits, e.g. "4111FF" becomes
					// "4111", so two more zeros of filler are added.
					panStart = (panStart.EndsWith("FF") ? panStart.Substring(0, 4) : panStart);
					field = new byte[2];
					Array.Copy(plain, offset + 4, field, 0, field.Length);
					string panEnd = BitConverter.ToString(field).Replace(StringTable.fns(-1170978182), string.Empty);
					this.maskedPan = panStart;
					for (int l = 0; l < panLength - panStart.Length - panEnd.Length; l++)
					{
						this.maskedPan = string.Concat(this.maskedPan, "0");
					}
					this.maskedPan = string.Concat(this.maskedPan, panEnd);
					offset = offset + 6;
				}
				if ((flags & 8192) != 0)
				{
					if (!HasBytes(plain, offset, 2))
					{
						terminal.StartErrorRequest(DeviceError.COMM_ERROR, Messages.eft);
						return;
					}
					field = new byte[2];
					Array.Copy(plain, offset, field, 0, field.Length);
					this.expiryDate = BitConverter.ToString(field).Replace(StringTable.fns(-1170978182), string.Empty);
					offset = offset + 2;
				}
				if ((flags & 4096) != 0)
				{
					if (!HasBytes(plain, offset, 26))
					{
						terminal.StartErrorRequest(DeviceError.COMM_ERROR, Messages.eft);
						return;
					}
					field = new byte[26];
					Array.Copy(plain, offset, field, 0, field.Length);
					this.cardholderName = ByteDecoder.ToText(field);
					offset = offset + 26;
				}
				if ((flags & 2048) != 0)
				{
					if (!HasBytes(plain, offset, 2))
					{
						terminal.StartErrorRequest(DeviceError.COMM_ERROR, Messages.eft);
						return;
					}
					field = new byte[2];
					Array.Copy(plain, offset, field, 0, field.Length);
					// Of the four hex digits, the middle three are kept, e.g. "0201" becomes
					// "201".
					this.serviceCode = BitConverter.ToString(field).Replace(StringTable.fns(-1170978182), string.Empty).Substring(1, 3);
					offset = offset + field.Length;
				}
				if ((flags & 1024) != 0)
				{
					if (!HasBytes(plain, offset, 1))
					{
						terminal.StartErrorRequest(DeviceError.COMM_ERROR, Messages.eft);
						return;
					}
					// The length byte counts hex digits, not bytes. 20 reads 10 bytes and keeps 20
					// digits; 19 also reads 10 bytes but keeps only 19.
					int ksnLength = plain[offset] & 255;
					field = new byte[(int)Math.Ceiling(ksnLength / 2d)];
					if (!HasBytes(plain, offset + 1, field.Length))
					{
						terminal.StartErrorRequest(DeviceError.COMM_ERROR, Messages.eft);
						return;
					}
					Array.Copy(plain, offset + 1, field, 0, field.Length);
					this.ksn = BitConverter.ToString(field).Replace(StringTable.fns(-1170978182), string.Empty).Substring(0, ksnLength);
					offset = offset + 1 + field.Length;
				}
				if ((flags & 512) != 0)
				{
					if (!HasBytes(plain, offset, 81))
					{
						terminal.StartErrorRequest(DeviceError.COMM_ERROR, Messages.eft);
						return;
					}
					// One length byte followed by a fixed 80-byte block.
					this.track1Length = string.Concat(plain[offset] & 255);
					field = new byte[80];
					Array.Copy(plain, offset + 1, field, 0, field.Length);
					this.encryptedTrack1 = BitConverter.ToString(field).Replace(StringTable.fns(-1170978182), string.Empty);
					offset = offset + 81;
				}
				if ((flags & 256) != 0)
				{
					int track2Size;
					// Relies on the config block parsed earlier in this frame. Without flag
					// 0x8000, encryptionAlgorithm is empty and the 40-byte size applies.
					if (this.encryptionAlgorithm == "AES192")
					{
						track2Size = 48;
					}
					else
					{
						track2Size = 40;
					}
					if (!HasBytes(plain, offset, 1 + track2Size))
					{
						terminal.StartErrorRequest(DeviceError.COMM_ERROR, Messages.eft);
						return;
					}
					this.track2Length = string.Concat(plain[offset] & 255);
					field = new byte[track2Size];
					Array.Copy(plain, offset + 1, field, 0, field.Length);
					this.encryptedTrack2 = BitConverter.ToString(field).Replace(StringTable.fns(-1170978182), string.Empty);
					offset = offset + 1 + track2Size;
				}
				if ((flags & 128) != 0)
				{
					if (!HasBytes(plain, offset, 113))
					{
						terminal.StartErrorRequest(DeviceError.COMM_ERROR, Messages.eft);
						return;
					}
					this.track3Length = string.Concat(plain[offset] & 255);
					field = new byte[112];
					Array.Copy(plain, offset + 1, field, 0, field.Length);
					this.encryptedTrack3 = BitConverter.ToString(field).Replace(StringTable.fns(-1170978182), string.Empty);
					offset = offset + 113;
				}
				if ((flags & 64) != 0)
				{
					if (!HasBytes(plain, offset, 11))
					{
						terminal.StartErrorRequest(DeviceError.COMM_ERROR, Messages.eft);
						return;
					}
					// The length counts hex digits within a fixed 10-byte block. Values above 20
					// are rejected, since Substring could not take more than 20 characters.
					int additionalLength = plain[offset] & 255;
					field = new byte[10];
					if (additionalLength > field.Length * 2)
					{
						terminal.StartErrorRequest(DeviceError.COMM_ERROR, Messages.eft);
						return;
					}
					Array.Copy(plain, offset + 1, field, 0, field.Length);
					this.additionalData = BitConverter.ToString(field).Replace(StringTable.fns(-1170978182), string.Empty).Substring(0, additionalLength);
					offset = offset + 11;
				}
			}
		}
		else
		{
			// 187 bytes: the header through byte 48, 120 track bytes at 49, an 8-byte value at 169
			// and a 10-byte value at 177.
			if (!HasBytes(data, 0, 187))
			{
				terminal.StartErrorRequest(DeviceError.COMM_ERROR, Messages.eft);
				return;
			}
			this.formatId = string.Concat(data[0] & 255);
			int panLength = data[1] & 255;
			byte[] field = new byte[3];
			Array.Copy(data, 2, field, 0, field.Length);
			string panStart = BitConverter.ToString(field).Replace(StringTable.fns(-1170978182), string.Empty);
			field = new byte[2];
			Array.Copy(data, 5, field, 0, field.Length);
			string panEnd = BitConverter.ToString(field).Replace(StringTable.fns(-1170978182), string.Empty);
			this.maskedPan = panStart;
			for (int m = 0; m < panLength - panStart.Length - panEnd.Length; m++)
			{
				this.maskedPan = string.Concat(this.maskedPan, "0");
			}
			this.maskedPan = string.Concat(this.maskedPan, panEnd);
			field = new byte[2];
			Array.Copy(data, 7, field, 0, field.Length);
			this.expiryDate = BitConverter.ToString(field).Replace(StringTable.fns(-1170978182), string.Empty);
			field = new byte[26];
			Array.Copy(data, 9, field, 0, field.Length);
			this.cardholderName = ByteDecoder.ToText(field);
			field = new byte[10];
			Array.Copy(data, 35, field, 0, field.Length);
			this.ksn = BitConverter.ToString(field).Replace(StringTable.fns(-1170978182), string.Empty);
			this.trackStatus1 = string.Concat(data[45] & 255);
			this.trackStatus2 = string.Concat(data[46] & 255);
			this.track1Length = string.Concat(data[47] & 255);
			this.track2Length = string.Concat(data[48] & 255);
			field = new byte[120];
			Array.Copy(data, 49, field, 0, field.Length);
			this.encryptedTracks = BitConverter.ToString(field).Replace(StringTable.fns(-1170978182), string.Empty);
			field = new byte[8];
			Array.Copy(data, 169, field, 0, field.Length);
			this.randomNumber = BitConverter.ToString(field).Replace(StringTable.fns(-1170978182), string.Empty);
			field = new byte[10];
			Array.Copy(data, 177, field, 0, field.Length);
			this.extendedKsn = BitConverter.ToString(field).Replace(StringTable.fns(-1170978182), string.Empty);
		}
	}

	private static bool HasBytes(byte[] buffer, int offset, int count)
	{
		// Subtracting offset from the length, instead of adding offset and count, keeps the
		// comparison from overflowing for large counts.
		return offset >= 0 && count >= 0 && buffer.Length - offset >= count;
	}

	/// <summary>
	/// Empty fields are still added. Dictionary.Add throws on a repeated key, so FieldKeys.boy must
	/// differ from the literal keys.
	/// </summary>
	internal Dictionary<string, string> ToDictionary()
	{
		Dictionary<string, string> values = new Dictionary<string, string>();
		values.Add(FieldKeys.boy, this.formatId);
		values.Add("5012", this.maskedPan);
		values.Add("5014", this.additionalData);
		values.Add("5010", this.expiryDate);
		values.Add("5011", this.cardholderName);
		values.Add("5025", this.ksn);
		values.Add("5039", this.serviceCode);
		values.Add("5031", this.track1Length);
		values.Add("5032", this.track2Length);
		values.Add("5027", this.track3Length);
		values.Add("5042", this.encryptedTracks);
		values.Add("5060", this.encryptedTrack1);
		values.Add("5056", this.encryptedTrack2);
		values.Add("5047", this.encryptedTrack3);
		values.Add("5013", this.rawName);
		values.Add("6181", this.trackStatus1);
		values.Add("6182", this.trackStatus2);
		values.Add("6183", this.trackStatus3);
		// Unlike the fields above, the two optional values are added only when non-null and
		// non-empty.
		if (this.optionalValue1 != null && !DictionaryHelper2.EqualsOrdinal(this.optionalValue1, string.Empty))
		{
			DictionaryHelper.Put(values, FieldKeys.bpu, this.optionalValue1);
		}
		if (this.optionalValue2 != null && !DictionaryHelper2.EqualsOrdinal(this.optionalValue2, string.Empty))
		{
			DictionaryHelper.Put(values, FieldKeys.bpz, this.optionalValue2);
		}
		return values;
	}
}
