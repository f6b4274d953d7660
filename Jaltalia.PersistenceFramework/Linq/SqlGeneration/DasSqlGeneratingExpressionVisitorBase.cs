using System.Linq.Expressions;
using Remotion.Linq.SqlBackend.SqlGeneration;

namespace Jaltalia.PersistenceFramework.Linq.SqlGeneration
{
    /// <summary>
    /// Specializes  <see cref="SqlGeneratingExpressionVisitor"/> by providing customized binary expression generation.
    /// </summary>
    /// <remarks>
    /// Overriding methods should only ever call the corresponding method of <see cref="BinaryExpressionTextGenerator" /> class and should handle any wrapping of parameters in this class.
    /// </remarks>
    internal abstract class DasSqlGeneratingExpressionVisitorBase
        :   SqlGeneratingExpressionVisitor
    {
        internal DasSqlGeneratingExpressionVisitorBase(ISqlCommandBuilder commandBuilder, ISqlGenerationStage stage)
            :   base(commandBuilder, stage)
        {
        }

        /// <summary>
        /// Plugging in the custom generator makes every binary comparison align constants with the
        /// column types they are compared to.
        /// </summary>
        protected override BinaryExpressionTextGenerator CreateBinaryExpressionTextGenerator()
        {
            return new DasBinaryExpressionTextGenerator(CommandBuilder, this);
        }
    }
}
