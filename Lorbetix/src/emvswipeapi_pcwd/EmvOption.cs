/*
 * EMV start options, with START at 0, numbered the same as the other EmvOption enums.
 */
namespace emvswipeapi_pcwd
{
	internal enum EmvOption
	{
		START,
		START_WITH_FORCE_ONLINE
	}
}
