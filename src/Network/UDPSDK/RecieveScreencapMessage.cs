/*
 * Declares RecieveScreencapMessage, a class with no members.
 */
namespace ValdeTec.Network.UDPSDK;

public class RecieveScreencapMessage
{
}
