using System.Reflection;
using System.Runtime.CompilerServices;

[assembly: AssemblyDescription("Advanced LRS Core Library")]
[assembly: AssemblyProduct("Advanced LRS DLLs")]
[assembly: AssemblyVersion("10.8.0.0")]
[assembly: AssemblyTrademark("")]
