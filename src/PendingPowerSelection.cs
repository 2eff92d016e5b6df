/*
 * One queued power change and the game time at which PowerSelection applies it.
 */
namespace ForsakenPowerWheel;
internal sealed class PendingPowerSelection
{
    internal PowerDefinition Power { get; set; }
    internal float ApplyAt { get; set; }
}
