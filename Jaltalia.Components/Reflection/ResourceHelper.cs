#nullable enable

namespace Jaltalia.Reflection;

using Internal;
using Serialization;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;

/// <summary>
///     Provides read-only helper functions to get the contents of resources provided with the library.
/// </summary>
public static class ResourceHelper
{
    /// <summary>
    ///     Gets the streams for the specified resource name.
    /// </summary>
    /// <param name="assembly">The assembly containing the specified resource.</param>
    /// <param name="resourceNames">The names of the requested resources.</param>
    /// <param name="assumeTenant">If <c>true</c>, a resource name ending in a numeric tenant part falls back to the name without that part when no exact match exists.</param>
    public static IEnumerable<ResourceStream> CreateStreamsForResource(this Assembly assembly, IEnumerable<string> resourceNames, bool assumeTenant)
    {
        // Searches the current UI culture's satellite assemblies before the main assembly, so
        // language-specific entries come first. Streams are opened only as the result is
        // enumerated.
        return assembliesForCulture.GetAssemblies(CultureInfo.CurrentUICulture).CreateStreamsForResource(assembly, resourceNames, assumeTenant);
    }

    /// <summary>
    ///     Gets an XmlReader which points to the XML from the specified Stream.
    /// </summary>
    /// <param name="stream">The stream containing some resource.</param>
    public static ResourceReader CreateXmlReader(ResourceStream stream)
    {
        if (stream == null) throw new ArgumentNullException(nameof(stream));

        // Reads the first node so the returned reader already points at content.
        var reader = new ResourceReader(SerializationHelper.CreateXmlReader(stream), stream.ResourceName);
        _ = reader.XmlReader.Read();
        return reader;
    }

    /// <summary>
    ///     Gets the contract for the specified Stream.
    /// </summary>
    /// <typeparam name="TDataContract">The type of data contract to return.</typeparam>
    /// <param name="stream">The stream containing serialized XML.</param>
    /// <param name="encoding">Optional <see cref="Encoding" /> to use.</param>
    private static TDataContract CreateDataContract<TDataContract>(Stream stream, Encoding? encoding)
    {
        using StreamReader reader = new(stream, encoding ?? Encoding.UTF8, true);
        // The stream reader lets a byte-order mark override the given encoding, and disposing it
        // also closes the resource stream.
        return reader.ReadToEnd().ToValue<TDataContract>();
    }

    private static ResourceStream GetResourceStream(Assembly resourceAssembly, string resourceName)
    {
        // Only the first match is used, so a localized copy takes precedence over the main
        // assembly's. Because the sequence is lazy, the remaining matches are never opened.
        var stream = resourceAssembly.CreateStreamsForResource(new[] { resourceName }, false).FirstOrDefault();
        if (stream == null)
            throw new ArgumentException(JaltaliaErrors.ResourceNotFound.FormatWith(resourceName, resourceAssembly.GetName().Name));

        return stream;
    }

    /// <summary>
    ///     Gets the named resource from the specified assembly.
    /// </summary>
    /// <param name="assembly">The calling assembly.</param>
    /// <param name="resourceName">The XmlResource key as defined in the solutions resource file.</param>
    public static ResourceStream CreateResourceStream(this Assembly assembly, string resourceName)
    {
        if (assembly is null) throw new ArgumentNullException(nameof(assembly));

        // Resolved the same way as GetResourceStream, but here a null assembly is rejected up
        // front.
        var stream = assembly.CreateStreamsForResource(new[] { resourceName }, false).FirstOrDefault();
        if (stream == null)
            throw new ArgumentException(JaltaliaErrors.ResourceNotFound.FormatWith(resourceName, assembly.GetName().Name));

        return stream;
    }

    /// <summary>
    ///     Gets an <see cref="XmlReader" /> for the requested resources.
    /// </summary>
    /// <param name="assembly">The calling assembly.</param>
    /// <param name="resourceNames">The names of the requested resources.</param>
    /// <param name="assumeTenant">If <c>true</c>, a resource name ending in a numeric tenant part falls back to the name without that part when no exact match exists.</param>
    public static IEnumerable<ResourceReader> CreateXmlReadersForResource(this Assembly assembly, IEnumerable<string> resourceNames, bool assumeTenant)
    {
        // Each reader is created only when the sequence reaches its stream.
        return assembly.CreateStreamsForResource(resourceNames, assumeTenant).Select(CreateXmlReader);
    }

    /// <summary>
    ///     Gets an <see cref="XmlReader" /> for the requested resource.
    /// </summary>
    /// <param name="assembly">The calling assembly.</param>
    /// <param name="resourceName">The XmlResource key as defined in the solutions resource file.</param>
    public static ResourceReader CreateXmlReaderForResource(this Assembly assembly, string resourceName)
    {
        // When nothing matches, First throws InvalidOperationException rather than the
        // ArgumentException raised by CreateResourceStream.
        return assembly.CreateXmlReadersForResource(new[] { resourceName }, false).First();
    }

    /// <summary>
    ///     Gets an <see cref="XmlReader" /> for the calling assembly and specified XML resource.
    /// </summary>
    /// <param name="resourceName">The XmlResource key as defined in the solutions resource file.</param>
    public static ResourceReader CreateXmlReaderForResource(string resourceName)
    {
        // GetCallingAssembly must stay in this method; moved into a helper, it would report this
        // library instead of the caller.
        return CreateXmlReaderForResource(Assembly.GetCallingAssembly(), resourceName);
    }

    /// <summary>
    ///     Gets the contents from the requested resource.
    /// </summary>
    /// <param name="assembly">The calling assembly.</param>
    /// <param name="resourceName">The name of the resource.</param>
    /// <param name="encoding">Optional <see cref="Encoding" /> to use.</param>
    public static string ReadResource(this Assembly assembly, string resourceName, Encoding? encoding = null)
    {
        using StreamReader reader =
            new(GetResourceStream(assembly, resourceName), encoding ?? Encoding.UTF8, true);
        // Disposing the reader also closes the resource stream.
        return reader.ReadToEnd();
    }

    /// <summary>
    ///     Gets a Data Contract from the serialized resource.
    /// </summary>
    /// <typeparam name="TDataContract">The type of data contract to return.</typeparam>
    /// <param name="assembly">The calling assembly.</param>
    /// <param name="resourceName">The name of the resource.</param>
    /// <param name="encoding">Optional <see cref="Encoding" /> to use.</param>
    public static TDataContract ReadDataContract<TDataContract>(this Assembly assembly, string resourceName, Encoding? encoding = null)
    {
        // The whole resource is read into a string before conversion.
        return ReadResource(assembly, resourceName, encoding).ToValue<TDataContract>();
    }

    /// <summary>
    ///     Gets multiple data contracts, one for each stream encountered.
    /// </summary>
    /// <typeparam name="TDataContract">The expected type of data contract to return.</typeparam>
    /// <param name="assembly">The calling assembly.</param>
    /// <param name="resourceNames">The names of the resource files.</param>
    /// <param name="encoding">Optional <see cref="Encoding" /> to use.</param>
    public static IEnumerable<TDataContract> ReadDataContracts<TDataContract>(this Assembly assembly,
        IEnumerable<string> resourceNames, Encoding? encoding = null)
    {
        // One contract per matching stream, each read when enumerated; every stream is closed
        // after it is read.
        return assembly.CreateStreamsForResource(resourceNames, false).Select(stream => CreateDataContract<TDataContract>(stream, encoding))!;
    }

    /// <summary>
    ///     Gets the data set stored in the resource as a <see cref="DataTable" />.
    /// </summary>
    /// <param name="assembly">The calling assembly.</param>
    /// <param name="resourceName">The resource file name holding the resource.</param>
    public static DataTable ReadDataTable(this Assembly assembly, string resourceName)
    {
        using var stream = (Stream)GetResourceStream(assembly, resourceName);
        // An invariant locale keeps sorting, comparisons and filter expressions independent of the
        // thread culture.
        var dataTable = new DataTable
        {
            Locale = CultureInfo.InvariantCulture
        };
        dataTable.ReadXml(stream);
        // Marks the loaded rows as unchanged so they don't count as pending additions.
        dataTable.AcceptChanges();
        return dataTable;
    }

    /// <summary>
    ///     Determines if the assembly contains the specified resource.
    /// </summary>
    public static bool HasResource(this Assembly assembly, string resourceName)
    {
        // Checks only exact names. Unlike stream lookup, this does not also match names that start
        // with the given name plus a dot.
        return assembliesForCulture.GetAssemblies(CultureInfo.CurrentUICulture).HasResource(assembly, resourceName);
    }

    /// <summary>
    ///     Writes the stream to the specified file, overwriting any file that exists.
    /// </summary>
    /// <param name="assembly">The calling assembly.</param>
    /// <param name="resourceName">The name of the resource.</param>
    /// <param name="targetFilename">The destination path.</param>
    /// <returns>A <see cref="FileInfo" /> pointing to the output file.</returns>
    public static FileInfo WriteResourceToFile(this Assembly assembly, string resourceName, string? targetFilename = null)
    {
        using var resourceStream = (Stream)GetResourceStream(assembly, resourceName);
        // Without a target, the resource name becomes a path relative to the current directory.
        var outputFile = new FileInfo(targetFilename ?? resourceName);
        if (!outputFile.Directory.Exists)
            outputFile.Directory.Create();

        // File.Create overwrites any existing file.
        using (Stream file = File.Create(outputFile.FullName))
            resourceStream.CopyTo(file);

        return outputFile;
    }

    internal const string Dot = ".";
    /// <summary>
    /// One cache shared by all calls, holding a lookup table per culture.
    /// </summary>
    private static readonly AssembliesForCulture assembliesForCulture = new();
}
