namespace Jaltalia
{
    /// <summary>
    /// Build date of an assembly as written in its AssemblyInfo (d.M.yyyy).
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false)]
    public sealed class JaltaliaAssemblyBuildDateAttribute : Attribute
    {
        public JaltaliaAssemblyBuildDateAttribute(string buildDate)
        {
            BuildDate = buildDate;
        }

        public string BuildDate { get; }
    }
}
