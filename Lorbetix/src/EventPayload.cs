/// <summary>
/// The engine's display-prompt result; the members follow the public DisplayPromptResult in its
/// order.
/// </summary>
internal enum EventPayload
{
    CANCELLED_BY_COMMAND,
    DISPLAY_END,
    CONFIRM_BUTTON_PRESSED,
    CANCEL_BUTTON_PRESSED,
    BUTTON_CONFIRMATION_TIMEOUT
}
