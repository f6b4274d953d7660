/*
 * Latency modes whose values are spaced (0, 10, 50), not consecutive.
 */
namespace Jaltalia.ServiceModel
{
    public enum NetworkLatencyMode
    {
        None = 0,
        Lan = 10,
        Wan = 50,
    }
}
