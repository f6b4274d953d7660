/*
 * Holds a process-wide producer factory set by Initialize. Producer builds the producer on its
 * first access and caches it, and it throws InvalidOperationException if no factory is set.
 * Cleanup clears both the factory and the cached producer.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Jaltalia.Kafka
{
    public static class KafkaContract
    {
        public const string Namespace = "http://jaltalia.example/Jaltalia/Kafka";

        private static Func<IKafkaProducer> createProducer;

        private static IKafkaProducer producer;

        public static IKafkaProducer Producer => producer ?? (producer = createProducer?.Invoke() ?? throw new InvalidOperationException(JaltaliaErrors.MethodNotCalled.FormatWith(new object[] { "KafkaContract.Initialize" })));

        public static void Initialize(Func<IKafkaProducer> createProducer)
        {
            KafkaContract.createProducer = createProducer ?? throw new ArgumentNullException(nameof(createProducer));
            // Clears the cached producer so the next access uses the new factory.
            producer = null;
        }

        /// <summary>
        /// After this, Producer throws until Initialize is called again.
        /// </summary>
        internal static void Cleanup()
        {
            createProducer = null;
            producer = null;
        }
    }
}
