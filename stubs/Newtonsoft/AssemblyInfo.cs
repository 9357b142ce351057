// The program overrides the stand-ins' internal virtuals, as it did inside the library they replace.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Client")]
