using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[assembly: AssemblyTitle("Evvodor")]

// The Guid names the single-instance mutex and window message (instancemanager.SingleInstance).
[assembly: Guid("6f1c2a4e-3b8d-4e7a-9c55-0d2f8b71a3e9")]

// No ThemeInfo: the program has no theme dictionaries (Themes/Generic.xaml), and the attribute's
// type (PresentationFramework) would stop Mono from reading these attributes, and so the resources.

// AppUpgrade sends Major.Minor.Build to the server; AboutBox shows the version.
[assembly: AssemblyVersion("1.0.0.0")]

// The tests reach the internal background tasks (Unzip) and Reader.
[assembly: InternalsVisibleTo("Evvodor.Tests")]
