using System.Reflection;

[assembly: AssemblyVersion("1.0.2.0")]
[assembly: AssemblyFileVersion("1.0.2.0")]
[assembly: AssemblyTitle("EnvolCyriVan")]
[assembly: AssemblyConfiguration("Release")]
