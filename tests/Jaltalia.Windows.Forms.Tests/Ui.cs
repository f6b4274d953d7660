using System.Collections.Concurrent;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Jaltalia.Windows.Forms.Tests
{
    /// <summary>
    /// Runs the forms of the tests one after another on one thread; a test that does not end in time fails.
    /// </summary>
    internal static class Ui
    {
        private static readonly BlockingCollection<Action> work = new();
        private static readonly List<System.Windows.Forms.Timer> timers = new();

        static Ui()
        {
            var thread = new Thread(() => { foreach (var action in work.GetConsumingEnumerable()) action(); }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        public static T Run<T>(Func<T> body, int timeoutSeconds = 30)
        {
            var result = new TaskCompletionSource<T>();
            work.Add(() =>
            {
                try { result.SetResult(body()); }
                catch (Exception e) { result.SetException(e); }
                finally { timers.ForEach(timer => timer.Dispose()); timers.Clear(); }
            });
            if (!result.Task.Wait(TimeSpan.FromSeconds(timeoutSeconds)))
                throw new TimeoutException("The form did not close in time.");
            return result.Task.Result;
        }

        public static void Run(Action body, int timeoutSeconds = 30) => Run(() => { body(); return 0; }, timeoutSeconds);

        /// <summary>Acts on the first visible form of the type once it shows (call on the UI thread before the form opens).</summary>
        public static void When<TForm>(Action<TForm> act) where TForm : Form
        {
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            timers.Add(timer);
            timer.Tick += (_, _) =>
            {
                var form = Application.OpenForms.OfType<TForm>().LastOrDefault(f => f.Visible && !f.IsDisposed);
                if (form == null)
                    return;
                timer.Dispose();
                act(form);
            };
            timer.Start();
        }

        public static T Field<T>(object owner, string name) =>
            (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)!.GetValue(owner);
    }
}
