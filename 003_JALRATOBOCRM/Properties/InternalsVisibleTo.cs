// The tests call the internal factories and helpers the program calls.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Handover.Tests")]
