using Jaltalia.Messaging.Internal;

namespace Jaltalia.Messaging;

public sealed partial class HttpPermissionInterceptor
{
    /// <summary>
    /// Puts the API key for the request into its metadata, so the receiving side can check it.
    /// </summary>
    private void SetApiKey(RequestExecutionInfo executionInfo)
    {
        executionInfo.Metadata.ApiKey = validator.GetApiKey(executionInfo.Request.GetType().FullName!);
    }
}
