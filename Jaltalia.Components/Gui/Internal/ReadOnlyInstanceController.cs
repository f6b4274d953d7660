/*
 * Pairs an entity with an instance controller, holding both through weak references so that a
 * registration kept by the per-type entry keeps neither object alive.
 */
namespace Jaltalia.Gui.Internal
{
    using System;
    using Jaltalia.Internal;

    internal sealed partial class ReadOnlyInstanceController : IReadOnlyController
    {
        private readonly Jaltalia.Internal.WeakReference<IGuiEditable> entityReference;
        private readonly Jaltalia.Internal.WeakReference<IReadOnlyController> controllerReference;

        internal ReadOnlyInstanceController(IGuiEditable entity, IReadOnlyController controller)
        {
            this.entityReference = new Jaltalia.Internal.WeakReference<IGuiEditable>(entity);
            this.controllerReference = new Jaltalia.Internal.WeakReference<IReadOnlyController>(controller);
        }
    }
}
