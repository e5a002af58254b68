// Stand-in for the SYSAREN web API and its sign-in services (in memory; sign-in is a plain stand-in with no login form).
// Run: dotnet run --project stubs/WebApi -- --urls http://localhost:5080 [--account someone@example.com]
WebApi.StandInServer.Create(args).Run();
