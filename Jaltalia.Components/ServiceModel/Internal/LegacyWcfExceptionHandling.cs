/*
 * Registers with ExceptionConverter, once per process, a factory that wraps an exception in
 * FaultException<FaultDetail>, together with the FaultException reviser. Later calls return at
 * once.
 */
using System.ServiceModel;

namespace Jaltalia.ServiceModel.Internal
{
    internal static class LegacyWcfExceptionHandling
    {
        private static bool wasInitialized;

        internal static void Initialize()
        {
            if (wasInitialized)
            {
                return;
            }

            wasInitialized = true;
            ExceptionConverter.Initialize(
                typeof(FaultException<FaultDetail>),
                (revised, exception, fillRemoteStackTrace) =>
                {
                    // The fault's reason is the revised exception's message. FaultDetail receives
                    // both exceptions so it can keep diagnostic fields from the original.
                    return new FaultException<FaultDetail>(new FaultDetail(revised, exception, fillRemoteStackTrace), revised.Message);
                },
                new FaultExceptionReviser());
        }
    }
}
