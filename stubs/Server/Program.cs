// Replacement for the app's outside servers (see README). Filled in by the Server work.
var app = WebApplication.CreateBuilder(args).Build();
app.Run();
