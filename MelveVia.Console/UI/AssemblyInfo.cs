using System.Runtime.CompilerServices;

// The console's tests call its internal rules (SecondaryServicesForm.ApplyServiceData).
[assembly: InternalsVisibleTo("MelveVia.Console.Tests")]
