using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Sig.Tests")]
