// The test project reaches the library's internal classes.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Tests")]
// The example asks the library's lookup for the hidden dictionary keys it sets.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Lorbetix.example")]
