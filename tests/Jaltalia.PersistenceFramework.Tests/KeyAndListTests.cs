/*
 * Checks how entity keys compare and order, concurrent first reads on a fresh client, and lists
 * that follow committed changes. This class has no constructor reset. The threaded test sets up
 * data access itself in each new application domain, and the list test calls the reset directly.
 */
using Jaltalia.PersistenceFramework.Tests.Model;
using Xunit;

namespace Jaltalia.PersistenceFramework.Tests
{
    public sealed class KeyAndListTests
    {
        [Fact]
        public void StringKeysCompareByTheirCaseRule()
        {
            // A key built with ignoreCase equals another ignoreCase key that differs only in case.
            // A case-sensitive key does not, and keys with different case rules differ even for
            // equal text.
            Assert.Equal(EntityKey.Create("Abc", ignoreCase: true), EntityKey.Create("aBC", ignoreCase: true));
            Assert.NotEqual(EntityKey.Create("Abc"), EntityKey.Create("aBC"));
            Assert.NotEqual(EntityKey.Create("Abc", ignoreCase: true), EntityKey.Create("Abc"));
        }

        [Fact]
        public void CompositeKeysCompareByTheirParts()
        {
            // Adding 2L to the one-part key gives the two-part key ("A", 2); StripKey on it gives
            // back ("A").
            var key = EntityKey.Create("A") + 2L;

            Assert.Equal(EntityKey.Create("A").Add(2L), key);
            // Parts are compared in order, so ("A", 1) sorts before ("A", 2).
            Assert.True((EntityKey.Create("A") + 1L).CompareTo(key) < 0);
            Assert.Equal(EntityKey.Create("A"), key.StripKey());
        }

        /// <summary>
        /// Contexts on several threads get the same key at once, as the first keys of a fresh client: each run takes a new
        /// domain, where the framework's and the runtime's statics are new. The threads collide in about four runs of five,
        /// hence three runs.
        /// </summary>
        [Fact]
        public void ContextsOnSeveralThreadsGetTheSameKeyAtOnce()
        {
            for (var run = 0; run < 3; run++)
            {
                // The new domain reuses this domain's setup, so it can load the same test
                // assembly.
                var domain = AppDomain.CreateDomain("Parallel" + run, null, AppDomain.CurrentDomain.SetupInformation);
                try
                {
                    // The client runs inside the new domain and passes only its string array back
                    // across the boundary, which is why it derives from MarshalByRefObject.
                    var client = (FreshClient)domain.CreateInstanceAndUnwrap(typeof(FreshClient).Assembly.FullName, typeof(FreshClient).FullName);
                    Assert.Equal(new[] { "First", "First", "First", "First" }, client.GetAtOnce(4));
                }
                finally
                {
                    // Unloading drops the domain's statics, so the next run starts fresh again.
                    AppDomain.Unload(domain);
                }
            }
        }

        private sealed class FreshClient : MarshalByRefObject
        {
            public string[] GetAtOnce(int threads)
            {
                MockDataAccess.Initialize();
                // The barrier holds each thread until all have arrived, so the contexts ask for
                // order 1 at the same moment. LongRunning gives each task its own thread, so the
                // barrier does not wait on tasks that never get a thread.
                using var start = new Barrier(threads);
                return Task.WhenAll(Enumerable.Range(0, threads).Select(_ => Task.Factory.StartNew(() =>
                {
                    start.SignalAndWait();
                    using var context = new DataContext();
                    return context.Get<Order>(1L).Name;
                }, TaskCreationOptions.LongRunning))).Result;
            }
        }

        [Fact]
        public void ListByFieldFollowsCommittedChanges()
        {
            MockDataAccess.Initialize();
            // The list is requested before any order is named "Listed" and checked again after the
            // commit. It must therefore pick up both the new order 7 and the renamed order 1.
            var list = DataContext.ReadOnly.GetList<Order>(EntityKey.Create("Listed"), Order.NameInfo);
            Assert.Empty(list);

            using (var context = new DataContext())
            {
                context.New<Order>(7L).Name = "Listed";
                context.Get<Order>(1L).Name = "Listed";
                context.Commit(true);
            }

            Assert.Equal(new[] { 1L, 7L }, list.Select(order => order.Id).OrderBy(id => id));
        }
    }
}
