using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[assembly: AssemblyTitle("FTSWTool")]
[assembly: AssemblyDescription("Foot switch configuration tool")]
[assembly: AssemblyProduct("FTSWTool")]
[assembly: ComVisible(false)]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
[assembly: InternalsVisibleTo("FTSWTool.Tests")]
