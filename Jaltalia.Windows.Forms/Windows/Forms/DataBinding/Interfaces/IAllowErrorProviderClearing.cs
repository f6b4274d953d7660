/*
 * Lets an implementer decide, per property name, whether errors reset.
 */
namespace Jaltalia.Windows.Forms.DataBinding.Interfaces
{
    public interface IAllowErrorProviderClearing
    {
        bool AllowErrorResetOnPropertyChanged(string propertyName);
    }
}
