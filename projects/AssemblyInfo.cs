// The program's assembly metadata, from the constants of Icons8Assembly.
using System.Reflection;

[assembly: AssemblyVersion(Icons8Assembly.Version)]
[assembly: AssemblyFileVersion(Icons8Assembly.BuildVersion)]
[assembly: AssemblyProduct(Icons8Assembly.Product)]
[assembly: AssemblyCompany(Icons8Assembly.Company)]
[assembly: AssemblyCopyright(Icons8Assembly.Copyright)]
[assembly: AssemblyTrademark(Icons8Assembly.Trademark)]
