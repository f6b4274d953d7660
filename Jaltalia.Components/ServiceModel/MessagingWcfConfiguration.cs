/*
 * Process-wide, settable WCF messaging limits with defaults: a one-minute request timeout, a pool
 * of 20 and 1048576 object-graph items.
 */
namespace Jaltalia.ServiceModel
{
    using System;

    public static class MessagingWcfConfiguration
    {
        public static TimeSpan RequestTimeout { get; set; } = TimeSpan.FromMinutes(1.0);

        public static int MaximumPoolSize { get; set; } = 20;

        public static int MaximumItemsInObjectGraph { get; set; } = 1048576;
    }
}
