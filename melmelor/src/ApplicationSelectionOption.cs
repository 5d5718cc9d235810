/*
 * Offers two application selection options as enum values: External and PinPad.
 */
namespace melmelor
{
    public enum ApplicationSelectionOption
    {
        External,
        PinPad
    }
}
