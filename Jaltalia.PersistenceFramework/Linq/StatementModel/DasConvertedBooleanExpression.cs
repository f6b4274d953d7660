/*
 * Holds a negation flag that swaps the database true and false values taken from the mapped
 * field's IBooleanInfo.
 */
namespace Jaltalia.PersistenceFramework.Linq.StatementModel
{
  using System.Linq.Expressions;
  using Jaltalia.Diagnostics;
  using Jaltalia.PersistenceFramework.Internal;
  using Remotion.Linq.SqlBackend.SqlStatementModel.Resolved;

  /// <summary>
  ///   Extension for <see cref="SqlConvertedBooleanExpression"/> that uses
  ///   <see cref="IBooleanInfo.TrueValue"/> and <see cref="IBooleanInfo.FalseValue"/>
  /// </summary>
  internal sealed class DasConvertedBooleanExpression :
    SqlConvertedBooleanExpression,
    IBooleanInfo,
    IMappedField
  {
    private readonly IBooleanInfo booleanInfo;
    private readonly bool negated;

    /// <summary>
    /// Both casts need the wrapped expression to implement IMappedField and its FieldInfo to
    /// implement IBooleanInfo. A Check.TypeIs call comes before each cast.
    /// </summary>
    internal DasConvertedBooleanExpression(Expression expression)
      : base(expression)
    {
      Check.TypeIs<IMappedField>(expression.GetType());
      var fieldInfo = ((IMappedField)expression).FieldInfo;
      Check.TypeIs<IBooleanInfo>(fieldInfo.GetType());
      this.booleanInfo = (IBooleanInfo)fieldInfo;
    }

    private DasConvertedBooleanExpression(Expression expression, bool negated)
      : this(expression)
    {
      this.negated = negated;
    }

    /// <summary>
    /// Negation adds no NOT node; it builds a fresh expression over the same operand with the flag
    /// flipped, so negating twice restores the original values. Example: for a field with TrueValue
    /// 1 and FalseValue 0, the negated expression reports TrueValue 0.
    /// </summary>
    internal Expression ApplyNotOperation() => new DasConvertedBooleanExpression(this.Expression, !this.negated);


    public object TrueValue => this.negated ? this.booleanInfo.FalseValue : this.booleanInfo.TrueValue;

    public object FalseValue => this.negated ? this.booleanInfo.TrueValue : this.booleanInfo.FalseValue;

    /// <summary>
    /// Exposes the unswapped boolean info as the field, so negation changes only what TrueValue and
    /// FalseValue report.
    /// </summary>
    IFieldInfo IMappedField.FieldInfo => (IFieldInfo)this.booleanInfo;
  }
}
