/*
 * Statement model element that carries the field metadata it maps.
 */
namespace Jaltalia.PersistenceFramework.Linq.StatementModel
{
    internal interface IMappedField
    {
        IFieldInfo FieldInfo { get; }
    }
}
