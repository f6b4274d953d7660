using Jaltalia.Internal;

namespace Jaltalia.Gui.Internal;

internal sealed partial class ReadOnlyInstanceController
{
    private IReadOnlyController? Controller => controllerReference.Target;

    /// <summary>
    /// Applies only to the entity it was registered for, and only while its controller is alive.
    /// </summary>
    public bool IsReadOnly(IGuiEditable entity)
        => ReferenceEquals(entityReference.Target, entity) && (Controller?.IsReadOnly(entity) ?? false);

    public void AddReadOnlyProperties(IGuiEditable entity, ICollection<IMemberInfo> properties)
    {
        if (ReferenceEquals(entityReference.Target, entity))
            Controller?.AddReadOnlyProperties(entity, properties);
    }

    /// <summary>
    /// Matches the registration of the controller for the entity; a collected entry matches too, so it gets removed.
    /// </summary>
    internal bool IsMatch(IGuiEditable entity, IReadOnlyController controller)
    {
        var target = entityReference.Target;
        var registeredController = Controller;
        return target == null || registeredController == null
            || (ReferenceEquals(target, entity) && ReferenceEquals(registeredController, controller));
    }
}
