/*
 * Handles one consumed Kafka message and returns a string result.
 */
namespace Jaltalia.Kafka
{
    public interface IKafkaConsumerService
    {
        string Execute(IKafkaMessage message);
    }
}
