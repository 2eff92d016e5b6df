/*
 * Lists three named values, Keyboard, GamepadButton and GamepadSticks, with no behaviour.
 */
namespace ForsakenPowerWheel;

internal enum PowerInputSource
{
    Keyboard,
    GamepadButton,
    GamepadSticks
}
