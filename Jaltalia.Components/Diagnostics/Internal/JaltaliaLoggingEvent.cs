/*
 * Log event that masks the contents of XML-like elements whose tag contains "Password" or
 * "ApiKey", matched case-insensitively. RenderedMessage, WriteRenderedMessage and FixVolatileData
 * each first call ReviseLogData. That method rewrites a plain string message, or a format
 * message's format and string arguments, only once, as wasRevised records. Example:
 * <Password>abc</Password> becomes <Password>***</Password>.
 */
using System;
using System.IO;
using System.Text;
using log4net.Core;
using log4net.Repository;
using Jaltalia.Collections.Generic;
using Jaltalia.Threading;

namespace Jaltalia.Diagnostics.Internal
{
  internal sealed class JaltaliaLoggingEvent : LoggingEvent
  {
    private bool wasRevised;

    internal JaltaliaLoggingEvent(Type callerStackBoundaryDeclaringType, ILoggerRepository repository, string loggerName, log4net.Core.Level level, object message, Exception exception) : base(callerStackBoundaryDeclaringType, repository, loggerName, level, message, exception)
    {
    }

    /// <summary>
    /// Revising first means the fixed copy of the message already holds the masked text.
    /// </summary>
    protected override void FixVolatileData(FixFlags flags)
    {
      ReviseLogData();
      base.FixVolatileData(flags);
    }

    public override string RenderedMessage
    {
      get
      {
        ReviseLogData();
        return base.RenderedMessage;
      }
    }

    public override void WriteRenderedMessage(TextWriter writer)
    {
      ReviseLogData();
      base.WriteRenderedMessage(writer);
    }

    private void ReviseLogData()
    {
      if (wasRevised)
        return;

      // Message objects of any other type are left unrevised.
      switch (MessageObject)
      {
        case log4net.Util.SystemStringFormat systemStringFormat:
          systemStringFormat.Format = ReviseString(systemStringFormat.Format);
          if (systemStringFormat.Args != null)
          {
            for (int index = 0; index < systemStringFormat.Args.Length; index++)
            {
              if (systemStringFormat.Args[index] is string str)
                systemStringFormat.Args[index] = ReviseString(str);
            }
          }
          break;

        case string str:
          MessageObject = ReviseString(str);
          break;
      }

      // Set even when nothing matched, so later calls return at once.
      wasRevised = true;
    }

    internal static string ReviseString(string value)
    {
      if (value.IsNullOrEmpty())
        return value;

      var isInBracket = false;
      StringBuilder builder = null;
      var lastIndex = value.Length - 1;
      var start = -1;

      var index = NextIndexOfSensitiveKey(value, 0, out int keyLength);
      // Alternates between two states: outside an element, it finds the '>' ending the opening tag
      // after a key; inside, it masks up to the '<' before the next key occurrence.
      while (index > 0)
      {
        if (isInBracket)
        {
          isInBracket = false;
          var indexOfStartBracket = index;
          // Walks back from the closing tag's key to its '<', then one step more to the last value
          // character.
          while (indexOfStartBracket > start && value[indexOfStartBracket] != '<')
            indexOfStartBracket--;

          indexOfStartBracket--;
          // An end before the start means the element is empty, so nothing is masked and no builder is
          // allocated.
          if (start <= indexOfStartBracket)
          {
            if (builder == null)
              builder = new StringBuilder(value);

            for (var i = start; i <= indexOfStartBracket; i++)
              builder[i] = '*';
          }
        }
        else
        {
          start = index + keyLength;
          while (start < lastIndex && value[start] != '>')
            start++;

          // With no '>' before the last character, the state stays outside and scanning resumes
          // from there.
          if (start < lastIndex)
          {
            isInBracket = true;
            start++;
          }

          index = start;
        }

        index = NextIndexOfSensitiveKey(value, index, out keyLength);
      }
      
      // The original string is returned when nothing was masked.
      return builder?.ToString() ?? value;
    }

    private static readonly string[] sensitiveKeys = { "Password", "ApiKey" }; 

    /// <summary>
    /// Finds the earliest match of any key at or after startIndex and returns that key's length in
    /// keyLength; returns -1 when there is none.
    /// </summary>
    private static int NextIndexOfSensitiveKey(string text, int startIndex, out int keyLength)
    {
      keyLength = 0;
      var foundIndex = -1;
      foreach (var sensitiveKey in sensitiveKeys)
      {
        var currentIndex = text.IndexOf(sensitiveKey, startIndex, StringComparison.OrdinalIgnoreCase);
        if (currentIndex < 0)
          continue;

        if ((foundIndex < 0) || (currentIndex < foundIndex))
        {
          keyLength = sensitiveKey.Length;
          foundIndex = currentIndex;
        }
      }

      return foundIndex;
    }
  }
}
