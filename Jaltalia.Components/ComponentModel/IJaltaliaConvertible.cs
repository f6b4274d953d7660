/*
 * Defines converting an object to a T and applying a T back.
 */
namespace Jaltalia.ComponentModel
{
  public interface IJaltaliaConvertible<T>
  {
    T Convert();
    void Apply(T value);
  }
}
