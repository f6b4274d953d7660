/*
 * Message contract for uploading one file into an archive. User, application, archive name and
 * file path travel as message headers, while the file content is the single streamed body member,
 * which the request owns and disposes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.ServiceModel;

namespace Jaltalia.Data.Interfaces
{
  [MessageContract, DebuggerDisplay("File = {FilePath}")]
  public sealed class UploadArchiveFileRequest : IDisposable
  {
    [MessageHeader(Namespace = "http://jaltalia.com/DataAccess")]
    public string UserIdentifier { get; set; } = string.Empty;

    [MessageHeader(Namespace = "http://jaltalia.com/DataAccess")]
    public string ApplicationName { get; set; } = string.Empty;

    [MessageHeader(Namespace = "http://jaltalia.com/DataAccess")]
    public string ArchiveName { get; set; } = string.Empty;

    [MessageHeader(Namespace = "http://jaltalia.com/DataAccess")]
    public string FilePath { get; set; } = string.Empty;

    [MessageBodyMember(Namespace = "http://jaltalia.com/DataAccess")]
    public Stream Content { get; set; } = Stream.Null;

    public void Dispose()
    {
      // The stream is disposed once; setting Content to null makes a repeated Dispose do nothing.
      if (Content != null)
      {
        Content.Dispose();
        Content = null;
      }
    }

    public override string ToString() => FilePath;
  }
}
