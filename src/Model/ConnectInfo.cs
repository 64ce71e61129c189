/*
 * Pairs a ConnectType with an int delay in a small value-type struct.
 */
using AdvancedSharpAdbClient;

namespace ValdeTec.Model;

public struct ConnectInfo
{
    public ConnectType ConnectType { get; set; }
    public int Delay { get; set; }
}
