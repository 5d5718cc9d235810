/// <summary>
/// Non-instantiable holder: the private constructor blocks creating instances from outside the
/// class.
/// </summary>
internal sealed class StaticUtilities
{
	private StaticUtilities()
	{
	}
}
