using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

// General information about the assembly. Application.ProductName and
// Application.CompanyName name the settings folders.
[assembly: AssemblyTitle("ZalveRo")]
[assembly: AssemblyDescription("Finds a robot controller board on a USB serial port and programs it")]
[assembly: AssemblyCompany("ZalveRo")]
[assembly: AssemblyProduct("ZalveRo")]
[assembly: ComVisible(false)]
[assembly: AssemblyVersion(ZalveRo.VersionModel.VersionClass.ASSEMBLY_VERSION_NUMBER)]
[assembly: InternalsVisibleTo("ZalveRo.Tests")]
