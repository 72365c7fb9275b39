using System.Reflection;
using System.Runtime.CompilerServices;

[assembly: AssemblyTitle ("XFAddin")]
[assembly: AssemblyDescription ("")]
[assembly: AssemblyConfiguration ("")]
[assembly: AssemblyCompany ("")]
[assembly: AssemblyProduct ("")]
[assembly: AssemblyCopyright ("")]
[assembly: AssemblyTrademark ("")]
[assembly: AssemblyCulture ("")]


[assembly: AssemblyVersion ("1.0.0.0")]
