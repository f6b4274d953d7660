/*
 * Combinable file-search flags; each member is a distinct power of two, so any subset can be
 * OR-ed.
 */
using System;

namespace Jaltalia.Io
{
    [Flags]
    public enum FileFindOptions
    {
        AddDirectory = 1,
        SearchSubdirectories = 2,
        OnlyWithArchiveBit = 4,
        OnlyWritable = 8,
        StopAfterFirstHit = 16,
    }
}
