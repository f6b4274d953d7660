/*
 * Turns exceptions into fault exceptions for a service boundary and back. Initialize supplies the
 * fault type, its factory and a base reviser. GetFaultException initializes through
 * LegacyWcfExceptionHandling when no type is set, runs other exceptions through the reviser list
 * and passes the result to the factory. Revisers live in one static list locked on its SyncRoot,
 * and the first one that handles the type and returns a value wins.
 */
#nullable enable

namespace Jaltalia.ServiceModel;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;
using Data.Interfaces;
using Internal;
using Reflection;

public static class ExceptionConverter
{
    private static readonly List<IExceptionReviser> revisers = new();

    private static Type? faultExceptionType;
    private static Func<Exception, Exception, bool, Exception>? createFaultException;

    /// <summary>
    /// Each call replaces the fault type and factory and puts its reviser at the front, ahead of
    /// all earlier ones.
    /// </summary>
    internal static void Initialize(Type faultExceptionType, Func<Exception, Exception, bool, Exception> createFaultException,
        IExceptionReviser reviser)
    {
        ExceptionConverter.faultExceptionType = faultExceptionType;
        ExceptionConverter.createFaultException = createFaultException;
        lock (RevisersLock)
            revisers.Insert(0, JaltaliaAssert.IsNotNull(reviser, nameof(reviser)));
    }

    public static Exception GetFaultException(Exception exception, bool fillRemoteStackTrace = true, string? cancellationId = null)
    {
        // A null argument is converted like any other exception rather than thrown.
        exception ??= new ArgumentNullException(nameof(exception));
        if (faultExceptionType == null)
            LegacyWcfExceptionHandling.Initialize();

        // An exception already of the fault type is returned as is, not wrapped again.
        if (faultExceptionType?.IsAssignableFrom(exception.GetType()) == true)
            return exception;

        var revisedException = GetRevisedException(exception, UpdateRecordInformation.Empty, cancellationId);
        return JaltaliaAssert.IsNotNull(createFaultException, nameof(createFaultException))(revisedException!, exception, fillRemoteStackTrace);
    }

    public static void SerializeException(Exception exception, XmlWriter writer, string? cancellationId = null)
    {
        GetFaultException(exception, true, cancellationId)
            .GetPropertyValue<FaultDetail>("Detail")
            .WriteXml(writer);
    }

    public static Exception GetOriginalException(Exception exception)
    {
        // Without a FaultDetail in its Detail property, the exception falls back to WrapWithClone.
        if (exception.GetPropertyValueOrDefault<object>("Detail") is not FaultDetail faultDetail)
            return exception.WrapWithClone();

        return faultDetail.GetOriginalException(exception);
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public static Exception GetOriginalException(XmlReader reader)
    {
        return new FaultDetail(reader).GetOriginalException(null);
    }

    private static object RevisersLock => ((System.Collections.ICollection)revisers).SyncRoot;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public static Exception? GetRevisedException(this Exception original, UpdateRecordInformation record, string? cancellationId = null)
    {
        if (original == null)
            throw new ArgumentNullException(nameof(original));

        original = original.WrapWithInnerException(ExceptionExtensions.DefaultUnwrapExceptionTypes);

        Exception? revisedException = null;

        if (revisers.Count > 0)
        {
            var type = original.GetType();
            lock (RevisersLock)
            {
                foreach (var reviser in revisers)
                {
                    // A reviser returning null lets later ones try; if none returns a value, the
                    // result of WrapWithInnerException is returned.
                    if (reviser.CanHandleExceptionType(type) && (revisedException = reviser.Revise(original, record, cancellationId)) != null)
                        break;
                }
            }
        }

        return revisedException ?? original;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public static void RegisterExceptionReviser<TException>(Func<TException, UpdateRecordInformation, string?, Exception> reviser)
        where TException : Exception
    {
        if (reviser == null)
            throw new ArgumentNullException(nameof(reviser));

        lock (RevisersLock)
        {
            // Scanning from the end leaves index at the first reviser that handles TException:
            // with R1 and R2 handling it in [R0, R1, R2], the new reviser goes in at 1; with none
            // it is appended.
            var index = revisers.Count;
            for (var i = index - 1; i >= 0; --i)
            {
                if (revisers[i].CanHandleExceptionType(typeof(TException)))
                    index = i;
            }

            revisers.Insert(index, new ExceptionReviser<TException>(reviser));
        }
    }
}
