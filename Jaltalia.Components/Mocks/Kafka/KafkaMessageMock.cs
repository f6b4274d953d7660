/*
 * An in-memory Kafka message for tests. Most of its metadata lives in a single string-keyed header
 * dictionary rather than in fields. Each header property stores its value under its own property
 * name. Typed values are turned to and from strings by StringConvert. The constructor fills in the
 * environment-derived headers. Custom headers go through the indexer and must start with "X-".
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Jaltalia.Diagnostics;
using Jaltalia.Kafka;
using Jaltalia.Serialization;

namespace Jaltalia.Mocks.Kafka
{
    public sealed class KafkaMessageMock : IKafkaMessage
    {
        #region Properties

        /// <summary>
        /// Holds the built-in headers, keyed by property name, along with custom "X-" headers, and
        /// stays empty until a header is set.
        /// </summary>
        private readonly Dictionary<string, string> headers = new Dictionary<string, string>();

        public bool IsTenantIdRequired { get; set; } = true;

        #endregion

        #region Constructor

        public KafkaMessageMock(string topic, string partitionKey, string eventName, string payload)
        {
            Topic = topic;
            PartitionKey = partitionKey;
            EventName = eventName;
            Payload = payload;

            ApplicationName = EnvironmentHelper.ApplicationName;
            Domain = EnvironmentHelper.RootNamespace;
            // The user principal name and the machine name, joined by "@".
            UserIdentifier = EnvironmentHelper.UserPrincipalName + "@" + Environment.MachineName;
            CreationDate = EnvironmentHelper.Now;
            TrackingId = EnvironmentHelper.NewGuidString(true);
        }

        #endregion

        #region IKafkaMessage Members
        #region Core Message Properties

        public string Topic { get; set; }
        public string PartitionKey { get; set; }

        #endregion
        #region Additional Message Properties

        public string Payload { get; set; }

        #endregion
        #region Additional Message Headers

        /// <summary>
        /// No name is passed, so CallerMemberName supplies "EventName" as the key. Renaming any of
        /// these properties therefore changes the header key it reads and writes.
        /// </summary>
        public string EventName { get => GetHeader(); set => SetHeader(value); }
        /// <summary>
        /// Typed headers are stored as strings through StringConvert and parsed back on each read.
        /// </summary>
        public long LanguageId { get => GetHeader<long>(); set => SetHeaderCore(value); }
        public string ApplicationName { get => GetHeader(); set => SetHeader(value); }
        public string Domain { get => GetHeader(); set => SetHeader(value); }
        public long? TenantId { get => GetHeader<long?>(); set => SetHeaderCore(value); }
        public string UserIdentifier { get => GetHeader(); set => SetHeader(value); }
        public DateTime CreationDate { get => GetHeader<DateTime>(); set => SetHeaderCore(value); }
        public string TrackingId { get => GetHeader(); set => SetHeader(value); }

        #endregion
        #region Processing

        public KafkaMessageState State { get; set; } = KafkaMessageState.Submitted;
        /// <summary>
        /// New messages default to partition 1 with no offset yet.
        /// </summary>
        public long? PartitionId { get; set; } = 1;
        public long? PartitionOffset { get; set; }
        public string ErrorMessage { get; set; }
        public long? ParentId { get; set; }
        public long? RetryNumber { get; set; }
        public string Consumer { get; set; }

        #endregion
        #region Custom Headers

        /// <summary>
        /// Lists the built-in and custom headers together, but only those that currently hold a
        /// value.
        /// </summary>
        public IEnumerable<string> HeaderNames => headers.Keys;

        public string this[string name]
        {
            // Reading is not checked for the "X-" prefix, so a built-in header such as "EventName"
            // can also be read through the indexer.
            get => GetHeader(name);
            set
            {
                // Writes must start with "X-", compared with case, so custom headers can't
                // overwrite built-in keys such as "TrackingId".
                var validatedName = ValidateHeaderName(name);
                SetHeader(value, validatedName);
            }
        }

        #endregion
        #endregion

        #region Header Helpers

        private static string ValidateHeaderName(string name)
        {
            var validatedName = JaltaliaAssert.IsNotNull(name, nameof(name));
            // An ordinal comparison means "x-foo" is rejected.
            if (!validatedName.StartsWith("X-", StringComparison.Ordinal))
            {
                throw new ArgumentOutOfRangeException(nameof(name),
                    JaltaliaErrors.CustomerHeadersMustStartWithX.FormatWith(name));
            }

            return name;
        }

        private string GetHeader([CallerMemberName] string name = "")
        {
            return headers.TryGetValue(name, out var value) ? value : null;
        }

        private T GetHeader<T>([CallerMemberName] string name = "")
        {
            return StringConvert.ToValue<T>(GetHeader(name));
        }

        private void SetHeader(string value, [CallerMemberName] string name = "")
        {
            // Setting null removes the key instead of storing null, so the header drops out of
            // HeaderNames and reads back as null.
            if (value == null)
            {
                headers.Remove(name);
                return;
            }

            headers[name] = value;
        }

        private void SetHeaderCore<T>(T value, [CallerMemberName] string name = "")
        {
            // Converts the typed value to its string form before storing it under the calling
            // property's name.
            SetHeader(StringConvert.ToString(value), name);
        }

        #endregion
    }
}
