/*
 * Builds the class diagram and the database diagram of the test model's namespace and checks that
 * each comes out as Graphviz DOT text with its expected markers. The constructor resets the mock
 * data access first, because both diagrams read table metadata.
 */
using Jaltalia.PersistenceFramework.Tests.Model;
using Jaltalia.PersistenceFramework.Visualization;
using Xunit;

namespace Jaltalia.PersistenceFramework.Tests
{
    public sealed class DiagramTests
    {
        /// <summary>The diagrams read the tables' metadata.</summary>
        public DiagramTests() => MockDataAccess.Initialize();

        [Fact]
        public void ClassDiagramIsWrittenAsDot()
        {
            var dot = ClassDiagramCreator.CreateGraph(typeof(Order).Assembly, typeof(Order).Namespace).ToString();

            Assert.StartsWith("digraph", dot);
            Assert.Contains("<TABLE", dot);
            Assert.Contains("+ Name : ", dot);
            Assert.Contains("splines=\"ortho\"", dot);
        }

        [Fact]
        public void DatabaseDiagramIsWrittenAsDot()
        {
            var dot = DatabaseDiagramCreator.CreateGraph(typeof(Order).Assembly, typeof(Order).Namespace).ToString();

            Assert.StartsWith("digraph", dot);
            Assert.Contains("OrderLines", dot);
            Assert.Contains("LINE_NO", dot);
            Assert.Contains("shape=\"record\"", dot);
        }
    }
}
