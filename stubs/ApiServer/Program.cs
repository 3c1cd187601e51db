// Stand-in for the calendar web service (not reachable here): the three LoopBack-style routes that the app
// calls, with their filter JSON applied to sample data, and the image files route.
// Start: dotnet run --project stubs/ApiServer -- --urls http://127.0.0.1:5080
using System;
using System.IO;

namespace ApiServer
{
    public static class Program
    {
        public static void Main(string[] args) =>
            CalendarService.Create(args, Path.Combine(AppContext.BaseDirectory, "data")).Run();
    }
}
