// The test project reaches the library's internal classes.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Tests")]
