/*
 * Defines Kafka client settings, including nullable timeout and size limits and a logging choice,
 * plus credential getters and a hook that records a consumer's exception with its message and
 * group.
 */
#region Imports

using Jaltalia.Kafka;

#endregion

namespace Jaltalia.Configuration
{
  public interface IKafkaConfiguration
  {
    string Brokers { get; }

    string ClientId { get; }

    int? MessageTimeout { get; }

    int? MessageMaxBytes { get; }

    string DebugContexts { get; }

    bool UseLog4Net { get; }

    string GetUserName();
    string GetPassword();
    void PersistConsumerException(IKafkaMessage message, System.Exception exception, string groupName);
  }
}
