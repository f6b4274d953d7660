/*
 * Data contract describing one file held in an archive: the archive name, the file path, its size
 * in bytes and a timestamp.
 */
using System;
using System.Runtime.Serialization;

namespace Jaltalia.Data.Interfaces
{
  [DataContract(Namespace = "http://jaltalia.com/DataAccess")]
  public sealed class ArchiveFileInfo
  {
    [DataMember(EmitDefaultValue = false)]
    public string ArchiveName { get; set; } = string.Empty;

    [DataMember(EmitDefaultValue = false)]
    public string FilePath { get; set; } = string.Empty;

    [DataMember(EmitDefaultValue = false)]
    public long FileSize { get; set; }

    [DataMember(EmitDefaultValue = false)]
    public DateTime Timestamp { get; set; }

    /// <summary>
    /// Integer division truncates the size: 1500 bytes shows as 1 KB, and anything under 1024 bytes
    /// as 0 KB.
    /// </summary>
    public override string ToString() => $"Archive: {ArchiveName}; Path: {FilePath}; Size: {FileSize / 1024} KB; Time: {Timestamp})";
  }
}
