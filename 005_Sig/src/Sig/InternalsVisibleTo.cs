[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Sig.Tests")]
