using System.Threading;
using System.Threading.Tasks;

namespace Jaltalia.Windows.Forms.Threading.Tasks
{
   /// <summary>
   /// Hilfsfunktionen für Tasks im GUI-Thread.
   /// </summary>
   internal static class TaskHelper
   {
      /// <summary>
      /// Liefert den <see cref="TaskScheduler"/> des aufrufenden (GUI-)Threads; ohne <see cref="SynchronizationContext"/> den Standard-Scheduler.
      /// </summary>
      internal static TaskScheduler CreateTaskScheduler()
      {
         return SynchronizationContext.Current == null ? TaskScheduler.Default : TaskScheduler.FromCurrentSynchronizationContext();
      }
   }
}
