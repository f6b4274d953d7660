/*
 * Hands out one CommentsForAssembly per assembly and one per XML file, loading the documentation
 * only on the first request for each key; an assembly and its XML file each get their own entry.
 */
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;

namespace Jaltalia.Xml {
    /// <summary>
    /// Keeps DocComments instances cached for reuse.
    /// </summary>
    public static class DocCommentCache {
        private readonly static ConcurrentDictionary<Assembly, CommentsForAssembly> cacheByAssembly = new ConcurrentDictionary<Assembly, CommentsForAssembly>();
        private readonly static ConcurrentDictionary<FileInfo, CommentsForAssembly> cacheByFile = new ConcurrentDictionary<FileInfo, CommentsForAssembly>();

        public static CommentsForAssembly Get(Assembly assembly) {
            return cacheByAssembly.GetOrAdd(assembly, assemblyNode => new CommentsForAssembly(assemblyNode));
        }

        public static CommentsForAssembly Get(FileInfo xmlFile) {
            // FileInfo keys compare by reference, so two FileInfo objects for one path get
            // separate entries.
            return cacheByFile.GetOrAdd(xmlFile, assemblyNode => new CommentsForAssembly(xmlFile.FullName));
        }
    }
}
