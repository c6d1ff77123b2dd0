using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using TORDALOR.Utility.Reflection;

[assembly: AssemblyTitle("CryptoClient")]
[assembly: AssemblyDescription("Шифрование файлов и электронная подпись CMS")]
[assembly: AssemblyCompany("CryptoClient")]
[assembly: AssemblyProduct("CryptoClient")]
[assembly: AssemblyCopyright("© CryptoClient, 2026")]
[assembly: ComVisible(false)]
[assembly: AssemblyVersion("2.0.0.0")]
[assembly: AssemblyFileVersion("2.0.0.0")]
[assembly: RTMVersion("2.0.0.0")]
[assembly: InternalsVisibleTo("CryptoClient.Tests")]
