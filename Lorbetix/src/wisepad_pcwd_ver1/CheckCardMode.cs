namespace wisepad_pcwd_ver1
{
	/// <summary>
	/// This enum has no QR_CODE, so the public QR_CODE has nothing to map to here. The other values
	/// follow the public order.
	/// </summary>
	internal enum CheckCardMode
	{
		/// <summary>
		/// Swipe or insert
		/// </summary>
		SWIPE_OR_INSERT,
		/// <summary>
		/// Swipe card only
		/// </summary>
		SWIPE,
		/// <summary>
		/// Insert card only
		/// </summary>
		INSERT,
		/// <summary>
		/// NFC card only
		/// </summary>
		TAP,
		/// <summary>
		/// Swipe or single tap
		/// </summary>
		SWIPE_OR_TAP,
		/// <summary>
		/// Insert or single tap
		/// </summary>
		INSERT_OR_TAP,
		/// <summary>
		/// Swipe, insert or single tap
		/// </summary>
		SWIPE_OR_INSERT_OR_TAP,
		/// <summary>
		/// Manual card number entry
		/// </summary>
		MANUAL_PAN_ENTRY
	}
}
