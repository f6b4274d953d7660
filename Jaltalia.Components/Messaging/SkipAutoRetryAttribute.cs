/*
 * Decides for each request type whether automatic retry is allowed, by checking for this attribute
 * and caching the answer per runtime type handle.
 */
using System;
using Jaltalia.Collections.Concurrent;
using Jaltalia.Extensions;

namespace Jaltalia.Messaging;

/// <summary>
/// Marks requests that must not be retried automatically.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class SkipAutoRetryAttribute : Attribute
{
  #region Class Fields

  private static readonly ICacheDictionary<RuntimeTypeHandle, bool> cache = new CacheDictionary<RuntimeTypeHandle, bool>();

  #endregion Class Fields

  #region Class Methods

  internal static bool CanRetry(object? request)
  {
    // A null request counts as retryable. Otherwise the answer is keyed by the type handle, and
    // CanRetryCore supplies the value.
    return request is null || cache.GetValue(request.GetType().TypeHandle, CanRetryCore);
  }

  /// <summary>
  /// Passing true also finds the attribute on base classes, so subclasses of a marked request are
  /// not retried either.
  /// </summary>
  private static bool CanRetryCore(RuntimeTypeHandle typeHandle) => !Type.GetTypeFromHandle(typeHandle).IsDefined(typeof(SkipAutoRetryAttribute), true);

  #endregion Class Methods
}
