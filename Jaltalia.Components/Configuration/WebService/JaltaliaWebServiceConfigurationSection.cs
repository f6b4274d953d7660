namespace Jaltalia.Configuration.WebService
{
    /// <summary>
    /// Read from the "jaltaliaWebService" section, per the base class naming rule.
    /// </summary>
    public sealed class JaltaliaWebServiceConfigurationSection : JaltaliaServiceConfigurationSectionBase<JaltaliaWebServiceConfigurationSection> { }
}
