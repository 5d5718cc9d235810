namespace emvswipeapi_pcwd
{
	/// <summary>
	/// The order matches the public CheckCardMode, with SWIPE_OR_INSERT at 0. The internal almelor
	/// enum differs, as it puts SWIPE first, so convert between them by name.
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
		/// Single tap only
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
		MANUAL_PAN_ENTRY,

		/// <summary>
		/// Detect a QR code
		/// </summary>
		QR_CODE
	}
}
