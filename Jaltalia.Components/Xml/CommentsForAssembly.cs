using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using Jaltalia.Mapping;
using Jaltalia.Xml.Internal;

namespace Jaltalia.Xml {
    /// <summary>
    /// Parses the XML documentation file for an assembly.
    /// </summary>
    public sealed class CommentsForAssembly {

        /// <summary>
        /// Keyed by the member's "name" attribute, e.g. "T:N.C" or "M:N.C.#ctor". A duplicate name
        /// keeps the last element.
        /// </summary>
        private readonly Dictionary<string, XmlElement> comments = new Dictionary<string, XmlElement>();
        private readonly ConcurrentDictionary<MemberInfo, string> memberIds = new ConcurrentDictionary<MemberInfo, string>();

        /// <summary>
        /// Has this DocComments instance been successfully constructed?
        /// </summary>
        public bool HasContent => comments.Count > 0;

        /// <summary>
        /// Expects the documentation file next to the assembly with the same base name, e.g.
        /// Foo.dll -&gt; Foo.xml.
        /// </summary>
        internal CommentsForAssembly(Assembly assembly) : this(GetPathFromAssembly(assembly)) { }

        /// <summary>
        /// A missing file gives an empty instance: HasContent is false and every lookup returns an
        /// empty string.
        /// </summary>
        internal CommentsForAssembly(string path) {
            if (File.Exists(path)) {
                // With a null XmlResolver, no external DTDs or entities are fetched while loading.
                var doc = new XmlDocument { XmlResolver = null };
                var settings = new XmlReaderSettings { XmlResolver = null };
                using (var reader = XmlReader.Create(path, settings)) {
                    doc.Load(reader);

                    // The make up of the XML file is a member element with a name attribute that is encoded with the type of member
                    // it is along with the fully qualified name of the member.
                    // To speed up the loading of the XML, rather than using XPath to query the document, all the member elements
                    // are stored in a dictionary keyed off the name attribute. Then to retrieve a piece of the comments, it becomes 
                    // a matter of using the MemberInfo to build the fully qualified name encoding and retrieving the XmlElement back.

                    var members = doc.SelectNodes("/doc/members/member");
                    if (members != null) {
                        foreach (XmlElement member in members) {
                            // fallback to avoid System.ArgumentNullException: Value cannot be null. (Parameter 'key')
                            if (member != null) {
                                comments[member.Attributes["name"].Value] = member;
                            }
                        }
                        return;
                    }
                }
            }
        }

        private static string GetPathFromAssembly(Assembly assembly) {
            return Path.Combine(Path.GetDirectoryName(assembly.Location),
                                                    Path.GetFileNameWithoutExtension(assembly.Location)) + ".xml";
        }

        public string GetComment(Type type, string childNodeName) {
            var id = DocCommentHelper.GetTypeId(type);
            return GetCommentCore(id, childNodeName);
        }

        /// <summary>
        /// Returns the text for the first instance of the given child element under the target class' node.
        /// Returns an empty string if none is found.
        /// </summary>
        internal string GetComment(Type type, XmlElementName childNodeName) {
            return GetComment(type, childNodeName.GetEnumMemberValue());
        }

        /// <summary>
        /// Returns the text for the first instance of the given child element under the target class' node.
        /// Returns an empty string if none is found.
        /// </summary>
        /// <param name="member">The member to look up in the doc file.</param>
        /// <param name="childNodeName">The child node to query.</param>
        public string GetComment(MemberInfo member, string childNodeName) {
            if (member == null) {
                throw new ArgumentNullException(nameof(member));
            }
            if (childNodeName.IsNullOrEmpty()) {
                throw new ArgumentNullException(nameof(childNodeName));
            }

            var id = GetMemberId(member);
            var result = GetCommentCore(id, childNodeName);

            // <inheritdoc/> adds the comments of the same member on the interfaces implemented by the declaring type.
            if (HasChildNode(id, "inheritdoc")) {
                // Joins the member's own text with the texts of same-named members on the
                // declaring type's interfaces. Duplicate and empty texts are dropped, and the rest
                // are separated by newlines.
                return new[] { result }.Concat(GetInheritedComments(member, childNodeName)).Distinct().Where(comment => !comment.IsNullOrEmpty()).ToString(Environment.NewLine);
            }

            return result;
        }

        /// <summary>
        /// Returns the text for the first instance of the given child element under the member's node.
        /// Returns an empty string if none is found.
        /// </summary>
        internal string GetComment(MemberInfo member, XmlElementName childNodeName) {
            return GetComment(member, childNodeName.GetEnumMemberValue());
        }

        private IEnumerable<string> GetInheritedComments(MemberInfo member, string childNodeName) {
            // Interfaces in other assemblies are read through their own cached instance.
            return from interfaceType in member.DeclaringType.GetInterfaces()
                   from memberInfo in interfaceType.GetMember(member.Name, member.MemberType, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)
                   select DocCommentCache.Get(memberInfo.DeclaringType.Assembly).GetCommentCore(GetMemberId(memberInfo), childNodeName);
        }

        private string GetMemberId(MemberInfo member) {
            // Member ids are cached per MemberInfo because building them allocates a string each
            // time.
            return memberIds.GetOrAdd(member, DocCommentHelper.GetMemberId);
        }

        private string GetCommentCore(string elementId, string childNodeName) {
            if (!TryGetChildNode(elementId, childNodeName, out var node)) {
                return string.Empty;
            }
            // Only the first text node is returned, so text after an inline element is not
            // included, e.g. "Gets <see cref=\"X\"/> value" yields "Gets ".
            return GetValue(node.ChildNodes.Cast<XmlNode>().FirstOrDefault(child => child.NodeType == XmlNodeType.Text));
        }

        private bool HasChildNode(string elementId, string childNodeName) {
            return TryGetChildNode(elementId, childNodeName, out _);
        }

        private bool TryGetChildNode(string elementId, string childNodeName, [NotNullWhen(true), MaybeNullWhen(false)] out XmlNode childNode) {
            if (comments.TryGetValue(elementId, out var memberNode)) {
                foreach (XmlNode node in memberNode.ChildNodes) {
                    // Only the first child element with that local name counts.
                    if (node?.LocalName == childNodeName) {
                        childNode = node;
                        return true;
                    }
                }
            }

            childNode = null;
            return false;
        }

        private static string GetValue(XmlNode node) {
            if (node?.Value == null) {
                return string.Empty;
            }

            var lines = node.Value.Split('\n').ToList();
            if (lines.Count == 0) {
                return string.Empty;
            } else if (lines.Count == 1) {
                return lines[0];
            }

            // Clean up any empty beginning or ending lines
            if (lines[0].IsNullOrWhiteSpace()) {
                lines.RemoveAt(0);
            }

            if (lines[lines.Count - 1].IsNullOrWhiteSpace()) {
                lines.RemoveAt(lines.Count - 1);
            }

            if (lines.Count == 0) {
                return string.Empty;
            }

            // Because the comments are indented for readability in the code file,
            // the smallest number of leading spaces over all lines is removed from each line.
            int minLeadingSpaces = lines.Min(line => line.TakeWhile(c => c == ' ').Count());
            if (minLeadingSpaces > 0) {
                for (int i = 0; i < lines.Count; i++) {
                    lines[i] = lines[i].Substring(minLeadingSpaces);
                }
            }

            return lines.ToString(Environment.NewLine);
        }
    }
}
