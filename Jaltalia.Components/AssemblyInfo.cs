using System;
using System.Reflection;
using Jaltalia;

[assembly: CLSCompliant(true)]
[assembly: AssemblyTitle("Jaltalia.Components")]
[assembly: AssemblyDescription("Contains C# helper components")]
[assembly: AssemblyVersion("2.22.0.0")]
[assembly: JaltaliaAssemblyBuildDate("19.7.2022")]
