/*
 * Factory for IWebClient instances.
 */
namespace Jaltalia.Net
{
    public interface IWebFactory
    {
        IWebClient CreateClient();
    }
}
