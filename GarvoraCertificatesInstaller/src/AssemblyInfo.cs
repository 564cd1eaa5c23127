using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;

[assembly: AssemblyTitle("GarvoraCertificatesInstaller")]
[assembly: AssemblyDescription("")]
[assembly: AssemblyCompany("www.certtools.example")]
[assembly: AssemblyProduct("Garvovex Cloud Services")]
[assembly: AssemblyCopyright("Sample Maker")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]
[assembly: Guid("5c069e72-f6cf-4fc7-88ee-44d20b79a6b6")]
[assembly: AssemblyVersion("18.9.5.0")]
[assembly: AssemblyFileVersion("17.4.3.0")]
[assembly: AssemblyConfiguration("")]
[assembly: InternalsVisibleTo("GarvoraCertificatesInstaller.Tests")]
