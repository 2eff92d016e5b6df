/*
 * Lists two named values, Rendered and Original, with no behaviour of their own.
 */
namespace ForsakenPowerWheel;

internal enum IconPack
{
    Rendered,
    Original
}
