/*
 * Declares the ChatIo class in the Common.Net.RPC namespace with no members.
 */
namespace Common.Net.RPC
{
  public sealed class ChatIo
  {

  }
}
