/*
 * Holds a resource's open stream with its name, both required, and converts implicitly to Stream
 * so it can be passed wherever a Stream is expected.
 */
#nullable enable

namespace Jaltalia.Reflection;

using Data.Interfaces;
using System;
using System.Diagnostics;
using System.IO;

[DebuggerDisplay("{Identifier}")]
public sealed class ResourceStream
{
    public Stream Stream { get; }

    public string ResourceName { get; }

    /// <summary>
    /// Stays at its default until GuessIdentifier is called.
    /// </summary>
    public TableIdentifier Identifier { get; private set; }

    /// <summary>
    ///     Initializes a new instance of the <see cref="ResourceStream" />.
    /// </summary>
    /// <param name="stream">The stream being exposed.</param>
    /// <param name="resourceName">The name of the resource being exposed.</param>
    public ResourceStream(Stream stream, string resourceName)
    {
        Stream = stream ?? throw new ArgumentNullException(nameof(stream));
        ResourceName = resourceName ?? throw new ArgumentNullException(nameof(resourceName));
    }

    /// <summary>
    /// Uses the three parts before the last dot-separated part: A.B.C.D.xml yields B, C and D; a
    /// name with fewer than four parts indexes below zero and throws.
    /// </summary>
    public void GuessIdentifier()
    {
        var parts = ResourceName.Split(ResourceHelper.Dot);
        var index = parts.Length - 4;
        Identifier = new TableIdentifier(parts[index], parts[index + 1], parts[index + 2]);
    }

    public static implicit operator Stream(ResourceStream resourceStream)
    {
        return JaltaliaAssert.IsNotNull(resourceStream, nameof(resourceStream)).Stream;
    }

    public Stream ToStream()
    {
        return Stream;
    }
}
