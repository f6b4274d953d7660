/*
 * Single-method contract for code that runs an application initialization step.
 */
namespace Jaltalia.Internal;

public interface IApplicationInitializer
{
	void Initialize();
}
