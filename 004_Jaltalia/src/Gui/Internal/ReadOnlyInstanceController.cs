namespace Jaltalia.Gui.Internal
{
    using System;
    using Jaltalia.Internal;

    internal sealed partial class ReadOnlyInstanceController : IReadOnlyController
    {
        private readonly WeakReference<IGuiEditable> entityReference;
        private readonly WeakReference<IReadOnlyController> controllerReference;

        internal ReadOnlyInstanceController(IGuiEditable entity, IReadOnlyController controller)
        {
            // Both references are weak, so this item alone keeps neither the record nor the
            // controller alive.
            this.entityReference = new WeakReference<IGuiEditable>(entity);
            this.controllerReference = new WeakReference<IReadOnlyController>(controller);
        }
    }
}
