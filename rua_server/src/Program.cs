/*
 * Turns caller-ID input into call events in two ways. CidCallAggregator takes timestamped text
 * lines (RING or KEY=value) one at a time, builds a single open CidCall, and reports it through
 * OnCall with a reason. Tick must be called periodically so that calls waiting for NAME, or silent
 * bursts, are still flushed. WhozzCallingParser turns one whole datagram into a WhozzCallRecord.
 * WhozzCallingDeduper then decides, per line number, whether that record repeats a recent one.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using Newtonsoft.Json;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Tests")]

namespace rua_server {
	// Groups raw CID lines (DATE/TIME/NAME/NMBR) with their framing RINGs
	// into one "call". NAME is given a short grace period after NMBR
	// arrives before the call is emitted.
	internal class CidCall {
		public int Rings = 0;
		public string Number = "";
		public string Name = "";
		public string Date = "";
		public string Time = "";
		public bool NameSeen = false;
		/// <summary>
		/// MinValue means no NMBR has arrived yet; Tick measures the NAME grace period from this
		/// time.
		/// </summary>
		public DateTime NmbrAt = DateTime.MinValue;
		/// <summary>
		/// Set once the call has been handled, including when it is dropped as a duplicate, so it
		/// is never emitted twice.
		/// </summary>
		public bool Emitted = false;
	}

	/// <summary>
	/// Holds at most one open call in cur. All timing comes from the now values the caller passes
	/// to HandleLine and Tick, never from the system clock.
	/// </summary>
	internal class CidCallAggregator {
		const double BurstEndSec = 12.0;      // gap after which a new burst is independent
		const double NameGraceSec = 2.0;      // wait for NAME after NMBR before emitting
		const double DedupeSec = 25.0;        // suppress retransmits of the same number

		/// <summary>
		/// Null when no burst is open; the next RING or field line starts a new CidCall.
		/// </summary>
		CidCall cur = null;
		DateTime lastActivityAt = DateTime.MinValue;
		/// <summary>
		/// Not reset by FinalizeBurst, so duplicate suppression also works across separate bursts.
		/// </summary>
		string lastEmittedNumber = null;
		DateTime lastEmittedAt = DateTime.MinValue;

		/// <summary>
		/// Receives the call and one of "ok", "private", "unavailable" or "no_cid"; a null handler
		/// still marks calls as emitted.
		/// </summary>
		public Action<CidCall,string> OnCall;

		public void HandleLine(string line, DateTime now) {
			line = line.Trim();
			if (line.Length == 0) return;

			if (string.Equals(line, "RING", StringComparison.OrdinalIgnoreCase)) {
				// A RING after more than 12 seconds of silence closes the previous call before a
				// new one starts counting.
				if (cur != null && (now - lastActivityAt).TotalSeconds > BurstEndSec)
					FinalizeBurst(now);

				// Forced: a RING arriving after NMBR emits the call without waiting for NAME.
				TryEmit(now, true);

				if (cur == null) cur = new CidCall();
				cur.Rings++;
				lastActivityAt = now;
				return;
			}

			int eq = line.IndexOf('='); // key=val
			// Rejects lines with no '=' and lines that start with '='.
			if (eq <= 0) return;

			string type = line.Substring(0, eq).Trim().ToUpperInvariant();
			string val = line.Substring(eq + 1).Trim();

			if (cur != null && lastActivityAt != DateTime.MinValue && (now - lastActivityAt).TotalSeconds > BurstEndSec)
				FinalizeBurst(now);

			// A repeated field starts a new call. For example, a second NMBR line finalizes the
			// old call before it is stored in a fresh CidCall.
			if (cur != null && IsFieldAlreadySet(type)) FinalizeBurst(now);

			if (cur == null) cur = new CidCall();
			lastActivityAt = now;

			switch (type) {
				case "DATE": cur.Date = val; break;
				case "TIME": cur.Time = val; break;
				case "NAME":
					// NameSeen is set even for the absence markers, so an unforced TryEmit can
					// still proceed with an empty name.
					cur.Name = (val == "O" || val == "P") ? "" : val; // absence markers
					cur.NameSeen = true;
					TryEmit(now, false);
					break;
				case "MESG":
					break; // ignored
				case "NMBR":
					cur.Number = val;
					cur.NmbrAt = now;
					// Unforced: emits now only if NAME was already seen; otherwise Tick forces it
					// once the 2-second grace period has passed.
					TryEmit(now, false);
					break;
			}
		}

		// Safety net in case NAME never arrives or NMBR sits unemitted.
		public void Tick(DateTime now) {
			// For example, NMBR at t=0 and no NAME: a Tick at t=2.5 emits the call with an empty
			// name.
			if (cur != null && !cur.Emitted && cur.NmbrAt != DateTime.MinValue && (now - cur.NmbrAt).TotalSeconds > NameGraceSec)
				TryEmit(now, true);
			// After 12 seconds of silence the burst is closed; a RING-only burst is reported as
			// "no_cid".
			if (cur != null && lastActivityAt != DateTime.MinValue && (now - lastActivityAt).TotalSeconds > BurstEndSec)
				FinalizeBurst(now);
		}

		/// <summary>
		/// Never emits without a number; force only skips the wait for NAME.
		/// </summary>
		void TryEmit(DateTime now, bool force) {
			if (cur == null || cur.Emitted) return;
			if (cur.Number.Length == 0) return;
			if (!force && !cur.NameSeen) return;

			string reason = "ok";
			// For any non-ok reason the number is cleared. For example, "UNKNOWN" contains no
			// digit, so it becomes "unavailable" with an empty number.
			if (cur.Number == "P") {
				reason = "private";
				cur.Number = "";
			} else if (cur.Number == "O") {
				reason = "unavailable";
				cur.Number = "";
			} else if (!HasDigit(cur.Number)) {
				reason = "unavailable";
				cur.Number = "";
			}

			if (reason == "ok") {
				// The same number within 25 seconds is marked emitted without calling OnCall. Only
				// "ok" calls update the deduplication state.
				if (cur.Number == lastEmittedNumber && (now - lastEmittedAt).TotalSeconds < DedupeSec) {
					cur.Emitted = true;
					return;
				}
				lastEmittedNumber = cur.Number;
				lastEmittedAt = now;
			}

			cur.Emitted = true;
			if (OnCall != null) OnCall(cur, reason);
		}

		void FinalizeBurst(DateTime now) {
			TryEmit(now, true);
			// Reached when no number was set. Rings alone yield "no_cid", while a burst with only
			// DATE or TIME and no rings is discarded silently.
			if (cur != null && !cur.Emitted && cur.Rings > 0) {
				cur.Emitted = true;
				if (OnCall != null) OnCall(cur, "no_cid");
			}

			cur = null;
			lastActivityAt = DateTime.MinValue;
		}

		/// <summary>
		/// MESG and unknown keys never count as repeats, so they cannot split a call.
		/// </summary>
		bool IsFieldAlreadySet(string type) {
			if (cur == null) return false;
			switch (type) {
				case "DATE": return cur.Date.Length > 0;
				case "TIME": return cur.Time.Length > 0;
				case "NAME": return cur.NameSeen;
				case "NMBR": return cur.Number.Length > 0;
			}
			return false;
		}

		static bool HasDigit(string s) {
			if (s == null) return false;
			foreach (char c in s) if (c >= '0' && c <= '9') return true;
			return false;
		}
	}

	// WhozzCalling caller-id: one datagram per call, so the whole call
	// arrives in a single packet and no cross-packet aggregation is needed.
	internal class WhozzCallRecord {
		/// <summary>
		/// Reason uses the same values as the aggregator; Port is built from the line number in
		/// Parse.
		/// </summary>
		public CidCall Call = new CidCall();
		public string Reason = "ok";
		public int Line = 0;
		public string Port = "";
	}

	internal static class WhozzCallingParser {
		/// <summary>
		/// CleanName compares these against the whole cleaned name, case-insensitively, and blanks
		/// it on a match.
		/// </summary>
		static readonly string[] AbsenceMarkers = new[] { "O", "P", "PRIVATE", "PRIVATE NUMBER", "PRIVATE CALLER", "ANONYMOUS", "BLOCKED", "RESTRICTED", "OUT-OF-AREA", "OUT OF AREA", "UNAVAILABLE", "UNKNOWN", "NO-CALLER-ID", "NO CALLER ID", "NO-CID", "NO CID" };

		// Leading markers that classify the call; more specific markers are
		// listed before the bare one-char forms.
		static readonly string[] PrivateMarkers = new[] { "PRIVATE NUMBER", "PRIVATE CALLER", "PRIVATE", "ANONYMOUS", "BLOCKED", "RESTRICTED", "P" };
		static readonly string[] UnavailableMarkers = new[] { "OUT-OF-AREA", "OUT OF AREA", "NO-CALLER-ID", "NO CALLER ID", "UNAVAILABLE", "UNKNOWN", "O" };
		static readonly string[] NoCidMarkers = new[] { "NO-CID", "NO CID" };

		/// <summary>
		/// Trims whitespace at both ends plus trailing '_' padding. For example, "private__"
		/// becomes "PRIVATE" after upper-casing, matches a marker, and returns "".
		/// </summary>
		static string CleanName(string rawName) {
			if (string.IsNullOrEmpty(rawName)) return "";
			int start = 0, end = rawName.Length;
			while (start < end && (rawName[start] == ' ' || rawName[start] == '\t' || rawName[start] == '\r' || rawName[start] == '\n')) start++;
			// Trailing '_' padding is trimmed too.
			while (end > start && (rawName[end - 1] == ' ' || rawName[end - 1] == '\t' || rawName[end - 1] == '\r' || rawName[end - 1] == '\n' || rawName[end - 1] == '_')) end--;
			string name = rawName.Substring(start, end - start);
			if (name.Length == 0) return "";
			string upper = name.ToUpperInvariant();
			if (IsAbsenceMarker(upper)) return "";
			return name;
		}

		/// <summary>
		/// Case-insensitive prefix test. For example, "P SMITH" matches "P" with after=1, but
		/// "O'BRIEN" fails because the apostrophe is not a boundary.
		/// </summary>
		static bool MatchLeadingMarker(string rest, string marker, out int after) {
			after = 0;
			if (rest.Length < marker.Length) return false;
			if (!string.Equals(rest.Substring(0, marker.Length), marker, StringComparison.OrdinalIgnoreCase)) return false;
			// Require a word boundary after the marker: space, tab,
			// underscore padding, or end of text. Keeps "O" from matching
			// the opening letter of a name.
			if (rest.Length > marker.Length) {
				char next = rest[marker.Length];
				if (next != ' ' && next != '\t' && next != '_') return false;
			}
			after = marker.Length;
			return true;
		}

		static string ExtractDigits(string s) {
			var sb = new StringBuilder(s.Length);
			// Drops every separator, so "(555) 123-4567" yields "5551234567".
			foreach (char c in s) if (IsDigit(c)) sb.Append(c);
			return sb.ToString();
		}

		static bool IsDigit(char c) { return c >= '0' && c <= '9'; }
		static bool IsAlpha(char c) { return (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z'); }

		// Strict parse of a date/time slot: "mm/dd hh:nn[AM|PM]".
		static bool TryParseDateTimeAt(string body, int pos, out string dateMmdd, out string timeHhmm, out int afterPos) {
			dateMmdd = "";
			timeHhmm = "";
			afterPos = pos;
			int len = body.Length;
			int i = pos;

			// Worked trace: "3/7 9:05PM" gives mm=3 and dd=7, then hh=9 and nn=05. PM follows with
			// no space and the text ends there, so hh becomes 21. The result is date "0307" and
			// time "2105".
			if (i >= len || !IsDigit(body[i])) return false;
			int mm = 0, mmLen = 0;
			while (i < len && IsDigit(body[i]) && mmLen < 2) { mm = mm * 10 + (body[i] - '0'); i++; mmLen++; }
			if (mm < 1 || mm > 12) return false;
			if (i >= len || body[i] != '/') return false;
			i++;
			int dd = 0, ddLen = 0;
			while (i < len && IsDigit(body[i]) && ddLen < 2) { dd = dd * 10 + (body[i] - '0'); i++; ddLen++; }
			if (ddLen == 0 || dd < 1 || dd > 31) return false;

			int spaceStart = i;
			while (i < len && (body[i] == ' ' || body[i] == '\t')) i++;
			// At least one space or tab is required between the date and the time.
			if (i == spaceStart || i >= len || !IsDigit(body[i])) return false;

			int hh = 0, hhLen = 0;
			while (i < len && IsDigit(body[i]) && hhLen < 2) { hh = hh * 10 + (body[i] - '0'); i++; hhLen++; }
			if (hhLen == 0 || hh > 23) return false;
			if (i >= len || body[i] != ':') return false;
			i++;
			if (i + 2 > len || !IsDigit(body[i]) || !IsDigit(body[i + 1])) return false;
			int nn = (body[i] - '0') * 10 + (body[i + 1] - '0');
			if (nn > 59) return false;
			i += 2;
			// A third minute digit makes the whole slot invalid rather than being treated as
			// payload.
			if (i < len && IsDigit(body[i])) return false;

			// Optional AM/PM suffix, with or without a space before it;
			// converted to 24h.
			int amPmStart = i;
			while (amPmStart < len && (body[amPmStart] == ' ' || body[amPmStart] == '\t')) amPmStart++;
			if (amPmStart + 2 <= len) {
				string maybeAmPm = body.Substring(amPmStart, 2).ToUpperInvariant();
				// Keeps the start of a name such as "AMY" from being taken as AM; in that case i
				// stays just after the minutes.
				bool boundaryOk = (amPmStart + 2 == len) || !IsAlpha(body[amPmStart + 2]);
				if (boundaryOk && (maybeAmPm == "AM" || maybeAmPm == "PM")) {
					// Hours outside 1–12 keep their value, but the suffix is still consumed.
					if (hh >= 1 && hh <= 12) {
						if (maybeAmPm == "AM") hh = (hh == 12) ? 0 : hh;
						else hh = (hh == 12) ? 12 : hh + 12;
					}
					i = amPmStart + 2;
				}
			}

			dateMmdd = mm.ToString("00") + dd.ToString("00");
			timeHhmm = hh.ToString("00") + nn.ToString("00");
			afterPos = i;
			return true;
		}

		// Parses a single WhozzCalling datagram, optionally wrapped in a
		// "^^...$" header. Returns false (record=null) for malformed or
		// unrecognized input.
		public static bool Parse(string raw, out WhozzCallRecord record) {
			record = null;
			if (string.IsNullOrEmpty(raw)) return false;

			int end = raw.Length;
			while (end > 0 && (raw[end - 1] == '\0' || raw[end - 1] == '\r' || raw[end - 1] == '\n')) end--;
			string body = raw.Substring(0, end);

			// A 21-character header with fixed markers at known positions is cut off. Any other
			// "^^" prefix is skipped through the first '$', and a missing '$' rejects the
			// datagram.
			if (body.Length > 21 && body[0] == '^' && body[1] == '^' && body[2] == '<' && body[3] == 'U' && body[4] == '>' && body[11] == '<' && body[12] == 'S' && body[13] == '>' && body[20] == '$') {
				body = body.Substring(21);
			} else if (body.Length >= 2 && body[0] == '^' && body[1] == '^') {
				int closeIdx = body.IndexOf('$');
				if (closeIdx < 0) return false;
				body = body.Substring(closeIdx + 1);
			}

			int start = 0, stop = body.Length;
			while (start < stop && (body[start] == ' ' || body[start] == '\t' || body[start] == '\r' || body[start] == '\n')) start++;
			while (stop > start && (body[stop - 1] == ' ' || body[stop - 1] == '\t' || body[stop - 1] == '\r' || body[stop - 1] == '\n' || body[stop - 1] == '\0')) stop--;
			body = body.Substring(start, stop - start);

			if (body.Length < 8) return false;

			int i = 0;
			int line = 0, lineDigits = 0;
			while (i < body.Length && IsDigit(body[i]) && lineDigits < 2) { line = line * 10 + (body[i] - '0'); i++; lineDigits++; }
			// The line number has one or two digits in the range 1–99 and must be followed by more
			// text.
			if (lineDigits == 0 || line < 1 || line > 99 || i >= body.Length) return false;
			// The line number is followed by a space or tab, or directly by
			// the direction letter.
			if (body[i] != ' ' && body[i] != '\t' && body[i] != 'I' && body[i] != 'i' && body[i] != 'O' && body[i] != 'o') return false;
			while (i < body.Length && (body[i] == ' ' || body[i] == '\t')) i++;
			if (i >= body.Length) return false;

			char dirChar = char.ToUpperInvariant(body[i]);
			string datePart = "";
			string timePart = "";
			int afterDate = 0;

			if (dirChar == 'I' || dirChar == 'O') {
				// In the direction form only 'I' followed by an 'S' tag is accepted. Otherwise the
				// date must start right after the line number.
				if (dirChar != 'I') return false; // only inbound calls are reported
				i++;
				while (i < body.Length && (body[i] == ' ' || body[i] == '\t')) i++;
				if (i >= body.Length) return false;
				char dataTag = char.ToUpperInvariant(body[i]);
				if (dataTag != 'S') return false;
				i++;

				// Padding between the 'S' tag and the date block varies, so
				// scan forward for the first position where a date block
				// actually begins.
				bool foundDateTime = false;
				for (int scan = i; scan < body.Length; scan++) {
					// A date may not start in the middle of a digit run, so trailing digits of a
					// longer number are skipped.
					bool prevIsDigit = scan > i && IsDigit(body[scan - 1]);
					if (!prevIsDigit && IsDigit(body[scan]) && TryParseDateTimeAt(body, scan, out datePart, out timePart, out afterDate)) {
						foundDateTime = true;
						break;
					}
				}
				if (!foundDateTime) return false;
			} else {
				if (!IsDigit(body[i])) return false;
				if (!TryParseDateTimeAt(body, i, out datePart, out timePart, out afterDate)) return false;
			}
			int payloadStart = afterDate;
			while (payloadStart < body.Length && (body[payloadStart] == ' ' || body[payloadStart] == '\t')) payloadStart++;

			string payload = body.Substring(payloadStart);

			// Each datagram is one complete call and counts as one ring.
			var outRec = new WhozzCallRecord {
				Line = line,
				Port = "whozz:line" + line,
				Call = new CidCall {
					Date = datePart,
					Time = timePart,
					Rings = 1,
				},
			};

			// A timestamp with nothing after it is reported as "no_cid".
			if (payload.Length == 0) {
				outRec.Reason = "no_cid";
				record = outRec;
				return true;
			}

			// One leading-marker match drives both the reason and name
			// extraction: whatever marker is consumed is stripped from the
			// name field.
			foreach (string marker in PrivateMarkers) {
				if (MatchLeadingMarker(payload, marker, out int after)) {
					outRec.Reason = "private";
					outRec.Call.Name = CleanName(payload.Substring(after));
					record = outRec;
					return true;
				}
			}
			// Private markers are tried first, so a payload starting "PRIVATE" is never classed as
			// unavailable. Within each array, longer phrases precede their shorter forms so that
			// the whole phrase is consumed.
			foreach (string marker in UnavailableMarkers) {
				if (MatchLeadingMarker(payload, marker, out int after)) {
					outRec.Reason = "unavailable";
					outRec.Call.Name = CleanName(payload.Substring(after));
					record = outRec;
					return true;
				}
			}
			foreach (string marker in NoCidMarkers) {
				if (MatchLeadingMarker(payload, marker, out int after)) {
					outRec.Reason = "no_cid";
					outRec.Call.Name = CleanName(payload.Substring(after));
					record = outRec;
					return true;
				}
			}

			// A number may start with a parenthesized area code.
			int i2 = 0;
			// For example, "(555) 123-4567 JOHN" skips past ')', one space before a digit, then
			// the token characters. The number is "5551234567" and the name is "JOHN". A ')' past
			// index 5 leaves i2 at 0, so the plain scan below runs instead.
			if (payload[0] == '(') {
				int close = payload.IndexOf(')');
				if (close > 0 && close <= 5) {
					i2 = close + 1;
					// Optional space between a parenthesized area code and
					// the local number.
					if (i2 < payload.Length && payload[i2] == ' ' && i2 + 1 < payload.Length && IsDigit(payload[i2 + 1])) i2++;
					while (i2 < payload.Length && IsPhoneTokenChar(payload[i2])) i2++;
				}
			}
			if (i2 == 0) {
				while (i2 < payload.Length && IsPhoneTokenChar(payload[i2])) i2++;
			}
			string numToken = payload.Substring(0, i2);
			string digits = ExtractDigits(numToken);

			// With no digits the whole payload, markers excepted, becomes the name under
			// "unavailable".
			if (digits.Length > 0) {
				outRec.Reason = "ok";
				outRec.Call.Number = digits;
				outRec.Call.Name = CleanName(payload.Substring(i2));
			} else {
				// No number: carry the name through as unavailable.
				outRec.Reason = "unavailable";
				outRec.Call.Number = "";
				outRec.Call.Name = CleanName(payload);
			}

			record = outRec;
			return true;
		}

		// Whole-name match against the known absence markers.
		static bool IsAbsenceMarker(string upper) {
			foreach (string m in AbsenceMarkers) {
				if (upper == m) return true;
			}
			return false;
		}

		static bool IsPhoneTokenChar(char c) {
			return IsDigit(c) || c == '-' || c == '+' || c == '(' || c == ')' || c == '.';
		}
	}

	/// <summary>
	/// Keeps only the last emitted record for each line number. "ok" records are compared by number
	/// within 25 seconds, other reasons by reason within 5 seconds.
	/// </summary>
	internal class WhozzCallingDeduper {
		const double DedupeSec = 25.0;  // identical-number retransmits, per line
		const double AnonDedupeSec = 5.0;

		class Entry {
			public string Number;
			public string Reason;
			public DateTime At;
		}

		readonly Dictionary<int,Entry> byLine = new Dictionary<int,Entry>();

		public bool ShouldEmit(WhozzCallRecord rec, DateTime now) {
			Entry prev;
			if (byLine.TryGetValue(rec.Line, out prev)) {
				double gap = (now - prev.At).TotalSeconds;
				if (rec.Reason == "ok") {
					// gap >= 0 means a timestamp earlier than the stored one never suppresses a
					// record.
					if (prev.Reason == "ok" && prev.Number == rec.Call.Number && gap >= 0 && gap < DedupeSec) return false;
				} else {
					if (prev.Reason == rec.Reason && gap >= 0 && gap < AnonDedupeSec) return false;
				}
			}
			// Suppressed records return before this point, so the window runs from the last
			// emitted record, not the last one received.
			byLine[rec.Line] = new Entry { Number = rec.Call.Number, Reason = rec.Reason, At = now };
			return true;
		}
	}
}
