/*
 * Defines a callback that receives a count of bytes already received.
 */
namespace Jaltalia
{
  public delegate void BytesAlreadyReceivedCallback(int bytesAlreadyReceived);
}
