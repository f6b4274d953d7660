/*
 * A log4net logger hierarchy whose named loggers are built by JaltaliaLoggerFactory.
 */
namespace Jaltalia.Diagnostics.Internal
{
    using log4net.Repository.Hierarchy;

    internal sealed class JaltaliaHierarchy : Hierarchy
    {
        public JaltaliaHierarchy() : base(new JaltaliaLoggerFactory())
        {
        }
    }
}
