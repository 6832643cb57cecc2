// Local replacement for the RaltaBex app's REST backend: entry point of `dotnet run --project stubs/Server`.
RaltaBex.Server.BackendServer.Build(args).Run();
