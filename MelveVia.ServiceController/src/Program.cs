// Passes the command-line arguments to HostProgram.MainAsync and awaits it, so the program ends
// when that task completes.
await HostProgram.MainAsync(args);
