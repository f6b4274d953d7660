/*
 * Collects a process's non-empty standard output lines as OutputDataReceived delivers them, under
 * a lock so ToString can join them while output still arrives. The events only come once output is
 * redirected and BeginOutputReadLine is called.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Jaltalia.Collections.Generic;

namespace Jaltalia.Diagnostics.Internal
{
  internal sealed class OutputCollector
  {
    private static readonly char[] splitCharacters = { '\r', '\n' };

    internal IList<string> Content { get; } = new List<string>();

    internal OutputCollector(Process process)
    {
      process.OutputDataReceived += OnReceived;
    }

    private void OnReceived(object sender, DataReceivedEventArgs e)
    {
      if (e.Data.IsNullOrEmpty())
        return;

      lock (this)
      {
        // Data containing a newline is split on '\r' and '\n', dropping empty pieces.
        if (e.Data.Contains('\n', StringComparison.Ordinal))
          Content.Add(e.Data.Split(splitCharacters, StringSplitOptions.RemoveEmptyEntries));
        else
          Content.Add(e.Data);
      }
    }

    public override string ToString()
    {
      lock (this)
        return Content.ToString(Environment.NewLine);
    }
  }
}
