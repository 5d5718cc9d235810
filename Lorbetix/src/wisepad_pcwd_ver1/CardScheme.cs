/*
 * Card schemes VISA 0, MASTER 1 and UNIONPAY 2, as in the public CardScheme.
 */
namespace wisepad_pcwd_ver1
{
	internal enum CardScheme
	{
		VISA,
		MASTER,
		UNIONPAY
	}
}
