/*
 * Rate limiter that counts calls per string key within fixed intervals. Each key gets its own
 * CounterEntry, holding a timer and a count, in a concurrent dictionary. Increment throws
 * QuotaExceededException once a key goes over the limit, and when a recipient is set it mails the
 * first rejection of an interval. Reset drops every entry, so each key starts over with a new
 * timer.
 */
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.ServiceModel;
using Jaltalia.Diagnostics;
using Jaltalia.Mail;

namespace Jaltalia.Security;

public sealed class LimitCounter
{
    private static readonly JaltaliaLog logger = new JaltaliaLog(typeof(LimitCounter));
    private readonly TimeSpan interval;
    private readonly long maximumPerInterval;
    private readonly string name;
    private readonly string? errorMailerFrom;
    private readonly string? errorMailerTo;
    private readonly bool shouldCreateExtendedErrorMessage;
    private readonly ConcurrentDictionary<string, CounterEntry> counters;

    /// <summary>
    /// Allows <paramref name="maximumPerInterval"/> calls per key and interval; with a mail recipient the first
    /// call over the limit in an interval is reported by mail.
    /// </summary>
    public LimitCounter(string name, TimeSpan interval, long maximumPerInterval, string? errorMailerFrom = null, string? errorMailerTo = null, bool shouldCreateExtendedErrorMessage = false)
    {
        this.name = name;
        this.interval = interval;
        this.maximumPerInterval = maximumPerInterval;
        this.errorMailerFrom = errorMailerFrom;
        this.errorMailerTo = errorMailerTo;
        this.shouldCreateExtendedErrorMessage = shouldCreateExtendedErrorMessage;
        counters = new ConcurrentDictionary<string, CounterEntry>();
    }

    /// <summary>
    /// Counts one call for the key; a call over the limit throws <see cref="QuotaExceededException"/>.
    /// </summary>
    public void Increment(string counterKey)
    {
        var counter = GetCounter(counterKey);
        // A mail goes out only when a recipient is set and the count is exactly maximum + 1, the
        // first rejected call of the interval. With a maximum of 5, the sixth call mails and the
        // seventh does not. A mail failure is only logged, and the quota exception is rethrown
        // either way.
        try
        {
            counter.Increment(this, counterKey);
        }
        catch (QuotaExceededException exception) when (!string.IsNullOrEmpty(errorMailerTo) && counter.Count == maximumPerInterval + 1)
        {
            try
            {
                SendErrorMail(exception);
            }
            catch (Exception mailException)
            {
                logger.Error(nameof(SendErrorMail), mailException);
            }

            throw;
        }
    }

    public void Reset() => counters.Clear();

    private CounterEntry GetCounter(string counterKey)
    {
        // The lookup first avoids allocating a CounterEntry on the common path. GetOrAdd still
        // returns the single stored entry if two threads add the same key at once.
        if (!counters.TryGetValue(counterKey, out var counter))
        {
            counter = counters.GetOrAdd(counterKey, new CounterEntry(interval));
        }

        return counter;
    }

    /// <summary>
    /// The extended form names the counter, key and counts, for example "name: message (key) - 6
    /// &gt; 5"; otherwise only the shared message is used.
    /// </summary>
    private string CreateErrorMessage(string counterKey, long newCount)
        => shouldCreateExtendedErrorMessage
            ? $"{name}: {ComponentErrors.LimitExceeded} ({counterKey}) - {newCount} > {maximumPerInterval}"
            : ComponentErrors.LimitExceeded;

    [SuppressMessage("Style", "IDE0017:Simplify object initialization")]
    private void SendErrorMail(Exception exception)
    {
        using (var mailer = new SmtpMailer())
        {
            mailer.From = errorMailerFrom;
            mailer.To = errorMailerTo;
            mailer.Subject = exception.Message;
            mailer.Body = exception.ToString(true);
            mailer.Send();
        }
    }

    private sealed class CounterEntry(TimeSpan interval)
    {
        private readonly IntervalTimer timer = new IntervalTimer(interval, true);

        internal long Count { get; private set; }

        [SuppressMessage("Microsoft.Reliability", "CA2002:DoNotLockOnObjectsWithWeakIdentity")]
        internal void Increment(LimitCounter counter, string counterKey)
        {
            // The lock keeps the timer check, the reset and the increment together for one key.
            // When the timer reports elapsed, the count restarts at 1 and the timer restarts, and
            // that call never throws. Otherwise the count keeps rising, so every call past the
            // maximum throws until the next reset; with a maximum of 3, the fourth call throws
            // with count 4.
            lock (this)
            {
                if (timer.IsElapsed)
                {
                    Count = 1;
                    timer.Start();
                    return;
                }

                if (++Count > counter.maximumPerInterval)
                {
                    throw new QuotaExceededException(counter.CreateErrorMessage(counterKey, Count));
                }
            }
        }
    }
}
