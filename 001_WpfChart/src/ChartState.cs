/*
 * Chart operating states: idle, recording, playing back or printing.
 */
namespace WpfChart
{
    public enum ChartState { Idle, Recording, Playing, Printing };
}
