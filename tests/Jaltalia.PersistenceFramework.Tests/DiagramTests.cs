using Jaltalia.PersistenceFramework.Tests.Model;
using Jaltalia.PersistenceFramework.Visualization;
using Xunit;

namespace Jaltalia.PersistenceFramework.Tests
{
    public sealed class DiagramTests
    {
        public DiagramTests() => _ = EntityTests.DataAccess;

        [Fact]
        public void ClassDiagramIsWrittenAsDot()
        {
            var dot = ClassDiagramCreator.CreateGraph(typeof(Book).Assembly, typeof(Book).Namespace).ToString();

            Assert.StartsWith("digraph", dot);
            Assert.Contains("<TABLE", dot);
            Assert.Contains("+ Title : ", dot);
            Assert.Contains("splines=\"ortho\"", dot);
        }

        [Fact]
        public void DatabaseDiagramIsWrittenAsDot()
        {
            var dot = DatabaseDiagramCreator.CreateGraph(typeof(Book).Assembly, typeof(Book).Namespace).ToString();

            Assert.StartsWith("digraph", dot);
            Assert.Contains("Book", dot);
            Assert.Contains("Pages", dot);
            Assert.Contains("shape=\"record\"", dot);
        }
    }
}
