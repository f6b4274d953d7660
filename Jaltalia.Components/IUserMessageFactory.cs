/*
 * Defines a source that produces a sequence of user messages.
 */
using System.Collections.Generic;

namespace Jaltalia
{
  public interface IUserMessageFactory
  {
    IEnumerable<UserMessage> CreateMessages();
  }
}
