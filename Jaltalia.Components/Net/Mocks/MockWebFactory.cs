/*
 * Hands out a new mock client for each call; all share static state.
 */
namespace Jaltalia.Net.Mocks
{
    public sealed class MockWebFactory : IWebFactory
    {
        public IWebClient CreateClient()
        {
            return new MockWebClient();
        }
    }
}
