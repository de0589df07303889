/*
 * Builds the web host with the default builder settings, uses Startup to set up services and the
 * request pipeline, then runs the host until it shuts down.
 */
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Hosting;

namespace KenodGridWithOData
{
    public class Program
    {
        public static void Main(string[] args)
        {
            BuildWebHost(args).Run();
        }

        public static IWebHost BuildWebHost(string[] args) =>
            WebHost.CreateDefaultBuilder(args)
                .UseStartup<Startup>()
                .Build();
    }
}
