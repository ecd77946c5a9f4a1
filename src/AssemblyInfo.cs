using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;

// General Information about an assembly is controlled through the following 
// set of attributes. Change these attribute values to modify the information
// associated with an assembly.
[assembly: AssemblyTitle("SMSmachine")]
[assembly: AssemblyDescription("Windows Phone Application")]
[assembly: AssemblyCompany("Northwind Mobile Works")]
[assembly: AssemblyProduct("SMSmachine Plus")]
[assembly: AssemblyCopyright("Copyright © 2010, v. 1.5.0")]
[assembly: AssemblyVersion("1.5.0.0")]
[assembly: NeutralResourcesLanguage("en")]
