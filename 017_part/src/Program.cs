await HostProgram.MainAsync(args);
