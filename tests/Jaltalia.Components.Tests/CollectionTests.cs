/*
 * Exercises the component library's caches, queue, pool, in-memory lock manager, typed parameter
 * lookup, filtered and complement binding lists, predicate combination and event aggregation. Each
 * test builds its own objects and checks one rule through their public calls. The event test is
 * the exception: it goes through the shared EventAggregator.Instance, so that instance outlives
 * the test.
 */
using System.Collections.Concurrent;
using System.ComponentModel;
using Jaltalia.Collections.Concurrent;
using Jaltalia.Collections.Generic;
using Jaltalia.ComponentModel;
using Jaltalia.Data.Interfaces;
using Jaltalia.Events;
using Jaltalia.Locking;
using Xunit;

namespace Jaltalia.Components.Tests;

/// <summary>Caches, queues, pools, in-memory locks and event aggregation.</summary>
public class CollectionTests
{
    [Fact]
    public void Cache_creates_each_value_once()
    {
        var cache = new CacheDictionary<int, string>();
        var calls = 0;

        Assert.Equal("7", cache.GetValue(7, key => { calls++; return key.ToString(); }));
        // The second factory would return "other", so getting "7" again and one call proves the
        // cached value wins and the factory runs only on a miss.
        Assert.Equal("7", cache.GetValue(7, key => { calls++; return "other"; }));
        Assert.Equal(1, calls);
    }

    [Fact]
    public void Self_cleaning_cache_keeps_a_value_that_an_update_returns_unchanged()
    {
        using var cache = new SelfCleaningCache<int, MemoryStream>(60);
        var stream = new MemoryStream();

        // The update returns the stored instance itself, so the readable stream shows the cache
        // does not dispose a value replaced by itself.
        cache.AddOrUpdate(1, stream, (key, old) => old);
        cache.AddOrUpdate(1, stream, (key, old) => old);

        Assert.True(stream.CanRead);
    }

    [Fact]
    public void Queue_processes_items_in_order_on_its_worker()
    {
        var processed = new ConcurrentQueue<int>();
        var queue = new ProducerConsumerQueue<int>(processed.Enqueue);

        for (var i = 1; i <= 5; i++)
            queue.Enqueue(i);
        // Flush precedes the assertion so all five items have reached the worker; the test then
        // checks they arrived in enqueue order.
        queue.Flush();

        Assert.Equal(new[] { 1, 2, 3, 4, 5 }, processed.ToArray());
    }

    [Fact]
    public void Pool_reuses_free_items_and_rejects_size_zero()
    {
        var created = 0;
        using var pool = new Pool<MemoryStream>(maxSize: 2, initializer: () => { created++; return new MemoryStream(); });

        var first = pool.Invoke(item => item);
        // Although maxSize allows two items, the second call gets the same freed instance and
        // created stays 1, so a free item is reused before a new one is made.
        var second = pool.Invoke(item => item);

        Assert.Same(first, second);
        Assert.Equal(1, created);
        Assert.Throws<ArgumentOutOfRangeException>(() => new Pool<MemoryStream>(maxSize: 0));
    }

    [Fact]
    public async Task Pool_with_zero_timeout_waits_for_a_busy_slot()
    {
        using var pool = new Pool<MemoryStream>(maxSize: 1, timeout: TimeSpan.Zero);
        Task<int>? waiting = null;

        // The outer call holds the only slot for 200 ms while the task calls Invoke; the test
        // expects it to wait and return 1 rather than fail at once under a zero timeout.
        pool.Invoke(item => { waiting = Task.Run(() => pool.Invoke(other => 1)); Thread.Sleep(200); });

        Assert.Equal(1, await waiting!);
    }

    [Fact]
    public void Memory_locks_block_other_sessions_until_released()
    {
        var manager = new MemoryLockManager();
        var keys = new[] { new LockKey(new TableIdentifier("db", "dbo", "Orders"), "17") };

        // A null result means every key was acquired; for s2 the single conflict names the holder
        // session s1.
        Assert.Null(manager.TryAcquireLocks("ann", "app", "s1", TimeSpan.FromMinutes(1), keys));
        var conflicts = manager.TryAcquireLocks("bob", "app", "s2", TimeSpan.FromMinutes(1), keys);
        Assert.Equal("s1", Assert.Single(conflicts).SessionId);

        // Passing null keys releases every lock of session s1, which frees key 17 for s2.
        manager.ReleaseLocks("app", "s1", null);
        Assert.Null(manager.TryAcquireLocks("bob", "app", "s2", TimeSpan.FromMinutes(1), keys));
    }

    [Fact]
    public void Expired_lock_of_another_session_is_taken_over()
    {
        var manager = new MemoryLockManager();
        var keys = new[] { new LockKey(new TableIdentifier("db", "dbo", "Orders"), "18") };

        // A negative timeout leaves the lock expired at once, so s2 takes it over and ListLocks
        // shows only s2.
        Assert.Null(manager.TryAcquireLocks("ann", "app", "s1", TimeSpan.FromMilliseconds(-1), keys));
        Assert.Null(manager.TryAcquireLocks("bob", "app", "s2", TimeSpan.FromMinutes(1), keys));
        Assert.Equal("s2", Assert.Single(manager.ListLocks(new ListLocksRequest())).SessionId);
    }

    [Fact]
    public void Parameter_dictionary_typed_lookup_finds_a_present_key_only()
    {
        var parameters = new ParameterDictionary { ["Count"] = 3 };
        var found = new bool[2];
        var count = 0;
        // Starting from a non-null value lets Assert.Null prove that a failed lookup resets the
        // out value.
        string? missing = "";

        // A StackOverflowException that reaches xunit hangs Mono's test host, so only its type leaves the lookup.
        Assert.Null(Record.Exception(() =>
        {
            found[0] = parameters.TryGetValue("Count", out count);
            // DayOfWeek.Monday was never stored, so this lookup must report false.
            found[1] = parameters.TryGetValue(DayOfWeek.Monday, out missing);
        })?.GetType());
        Assert.Equal(new[] { true, false }, found);
        Assert.Equal(3, count);
        Assert.Null(missing);
    }

    [Fact]
    public void Sorting_a_filtered_list_sorts_its_view()
    {
        // The predicate accepts every item, so the view starts as 3, 1, 2 and ApplySort sorts by
        // the wrapper's Value property.
        var view = new FilteredBindingList<PrimitiveWrapper<int>>(new PrimitiveList<int>(3, 1, 2), item => true);

        view.ApplySort("Value");

        Assert.Equal(new[] { 1, 2, 3 }, view.Select(item => item.Value));
    }

    [Fact]
    public void Or_with_a_missing_predicate_accepts_every_item()
    {
        Func<int, bool> never = item => false;

        Assert.True(never.Or(null)(1));
    }

    private sealed class Complement : ComplementList<string, string, string>
    {
        public Complement(BindingList<string> all, BindingList<string> selected) : base(all, selected, item => item) { }
        protected override string UnknownKey => "";
        protected override string TransformItemToSelected(string item) => item;
        protected override string TransformSelectedToItem(string item) => item;
    }

    [Fact]
    public void Complement_follows_removals_after_a_reset_of_all_items()
    {
        var all = new BindingList<string> { "a", "b", "c" };
        using var complement = new Complement(all, new BindingList<string> { "b" });

        // With events switched off, "d" reaches the complement only through ResetBindings; the
        // later removal must then drop it, leaving the unselected items a and c.
        all.RaiseListChangedEvents = false;
        all.Add("d");
        all.RaiseListChangedEvents = true;
        all.ResetBindings();
        all.Remove("d");

        Assert.Equal(new[] { "a", "c" }, complement);
    }

    public sealed class OrderSaved : ActionEvent<string>
    {
    }

    [Fact]
    public void Events_reach_matching_subscribers_until_unsubscribed()
    {
        var received = new List<string>();
        var orderSaved = EventAggregator.Instance.GetEvent<OrderSaved>();

        // The filter passes only payloads starting with "A", so B-1 is skipped and A-2 arrives
        // after the token is disposed and is dropped.
        var token = orderSaved.Subscribe(received.Add, true, payload => payload.StartsWith("A"));
        orderSaved.Publish("A-1");
        orderSaved.Publish("B-1");
        token.Dispose();
        orderSaved.Publish("A-2");

        // GetEvent returns the same event instance on each call for the same type.
        Assert.Same(orderSaved, EventAggregator.Instance.GetEvent<OrderSaved>());
        Assert.Equal(new[] { "A-1" }, received);
    }
}
