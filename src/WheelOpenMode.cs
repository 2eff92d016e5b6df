/*
 * Lists three named values, HoldPower, SeparateKey and Both, with no behaviour.
 */
namespace ForsakenPowerWheel;

internal enum WheelOpenMode
{
    HoldPower,
    SeparateKey,
    Both
}
