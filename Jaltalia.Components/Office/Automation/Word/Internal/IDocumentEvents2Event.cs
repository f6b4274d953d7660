/*
 * Exposes the IDocumentEvents2 callbacks as .NET events; both ComEventInterface arguments name
 * that same sink interface.
 */
namespace Jaltalia.Office.Automation.Word.Internal
{
    using System;
    using System.Runtime.InteropServices;

    [ComEventInterface(typeof(IDocumentEvents2), typeof(IDocumentEvents2))]
    [ComVisible(false)]
    internal interface IDocumentEvents2Event
    {
        event EventHandler Ignore;

        event EventHandler Close;
    }
}
