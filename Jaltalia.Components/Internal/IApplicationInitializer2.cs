/*
 * Extends the initializer with a second callback, InitializationFinished, separate from
 * Initialize.
 */
namespace Jaltalia.Internal;

public interface IApplicationInitializer2 : IApplicationInitializer
{
	void InitializationFinished();
}
