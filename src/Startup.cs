using KenodGridWithOData.Controllers;
using KenodGridWithOData.Models;
using Microsoft.AspNet.OData.Builder;
using Microsoft.AspNet.OData.Extensions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;

namespace KenodGridWithOData
{
    public class Startup
    {
        /// <summary>
        /// OData services must be registered before MVC routes can map an OData service route.
        /// </summary>
        public void ConfigureServices(IServiceCollection services)
        {
            services.AddOData();
            services.AddMvc(options => options.EnableEndpointRouting = false).AddNewtonsoftJson();
        }

        // This method gets called by the runtime. Use this method to configure the HTTP request pipeline.
        public void Configure(IApplicationBuilder app, IHostingEnvironment env)
        {
            if (env.IsDevelopment())
            {
                app.UseDeveloperExceptionPage();
            }


            app.UseStaticFiles();

            // Each entity set name becomes the URL segment under Services, e.g. Services/Test, and
            // must match the controller name prefix.
            var builder = new ODataConventionModelBuilder();
            // Query options not enabled here are rejected even when a controller action carries
            // EnableQuery.
            builder.EntitySet<Test>("Test").EntityType
                .Filter() // Allow Filter
                .Count() // Allow count (eg : Customer/$count gets number of customer)
                .Expand() // Allow $expand
                .OrderBy() // Allow $OrderBy
                .Page() // Allow $top & $skip
                .Select(); // Allow $select
            builder.EntitySet<Detail>("Detail").EntityType
                .Filter() // Allow Filter
                .Count() // Allow count (eg : Customer/$count gets number of customer)
                .Expand() // Allow $expand
                .OrderBy() // Allow $OrderBy
                .Page() // Allow $top & $skip
                .Select(); // Allow $select

            app.UseMvc(routebuilder =>
            {
                // OData route is mapped before the default route so Services URLs reach the OData
                // controllers first.
                routebuilder.MapODataServiceRoute("ODataRoutes", "Services", builder.GetEdmModel());
                routebuilder.MapRoute("default", "{controller=Home}/{action=Index}");
            });
        }
    }
}
