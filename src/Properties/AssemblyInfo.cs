using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("C1.Data.Tests")]
