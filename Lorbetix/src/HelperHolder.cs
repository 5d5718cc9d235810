/// <summary>
/// A holder that cannot be instantiated.
/// </summary>
sealed class HelperHolder
{
	private HelperHolder()
	{
	}
}
