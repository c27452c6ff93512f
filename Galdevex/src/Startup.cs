/*
 * Sets up the web host: EF Core contexts, MVC with a custom DateTime binder and Newtonsoft JSON,
 * SignalR, Swagger, the Ethereum and IPFS helpers, the repositories and the background services.
 * Configure then adds file logging, migrates every context and builds the request pipeline in
 * order, ending with the SignalR hub endpoint. It also stores the ShareBetTemplate directory path
 * in Constants.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.FileProviders;
using Microsoft.EntityFrameworkCore;

using System;
using System.IO;
using System.Reflection;

using Framework;

using Microsoft.OpenApi;
using Models;
using Repositories;
using SQLite;
using Models.Enums;
using Galdevex.Hubs;
using Ethereum;
using Galdevex.Binders;
using Newtonsoft.Json;
using System.IO.Compression;

namespace Galdevex
{
    public class Startup
    {
        public Startup(IConfiguration configuration)
        {
            Configuration = configuration;
        }

        public IConfiguration Configuration { get; }

        public void ConfigureServices(IServiceCollection services)
        {
            services.AddDbContext<StorageContext>(ServiceLifetime.Scoped);
            services.AddDbContext<WalletContext>(ServiceLifetime.Scoped);
            services.AddDbContext<StateContext>(ServiceLifetime.Scoped);
            services.AddMemoryCache();
            services.AddMvc(options =>
            {
                // Inserted at index 0 so DateTimeModelBinderProvider is consulted before the
                // built-in providers for every bound parameter.
                options.ModelBinderProviders.Insert(0, new DateTimeModelBinderProvider());
                // Turned off because the pipeline uses UseMvc, which requires the legacy routing
                // mode.
                options.EnableEndpointRouting = false;
            }).SetCompatibilityVersion(CompatibilityVersion.Version_2_1).AddNewtonsoftJson(options => {
                // Dates are written and read as UTC in ISO 8601 form, and object cycles are
                // skipped instead of throwing during serialization.
                options.SerializerSettings.DateTimeZoneHandling = DateTimeZoneHandling.Utc;
                options.SerializerSettings.DateFormatHandling = DateFormatHandling.IsoDateFormat;
                options.SerializerSettings.ReferenceLoopHandling = ReferenceLoopHandling.Ignore;
            });
            services.AddSignalR();
            services.AddSwaggerGen(c =>
            {
                c.SwaggerDoc("v1", new OpenApiInfo
                {
                    Title = "Brivaro API",
                    Version = "v1",
                    Contact = new OpenApiContact { Name = "Brivaro Team", Email = "support@vendor.example", Url = new Uri("https://vendor.example/") },
                });

                // Both XML documentation files are read from the app's base directory, so
                // Galdevex.xml and Models.xml must be placed there for their comments to appear in
                // Swagger.
                var basePath = AppContext.BaseDirectory;
                var xmlPath = Path.Combine(basePath, "Galdevex.xml");
                c.IncludeXmlComments(xmlPath);
                xmlPath = Path.Combine(basePath, "Models.xml");
                c.IncludeXmlComments(xmlPath);
                
                c.EnableAnnotations();
            });
            services.Configure<Networks>(Configuration.GetSection("Networks"));
            // One EthLib and one IpfsLib are shared by controllers and hosted services for the
            // app's lifetime.
            services.AddSingleton<EthLib>();
            services.AddSingleton<Ipfs.IpfsLib>();
            services.AddTransient<IWalletsRepository, WalletsRepository>();
            services.AddTransient<ITrackersRepository, TrackersRepository>();
            services.AddTransient<IOraclesRepository, OraclesRepository>();
            services.AddTransient<IHousesRepository, HousesRepository>();
            services.AddTransient<IAdminRepository, AdminRepository>();
            services.AddTransient<INetworkRepository, NetworkRepository>();
            services.AddTransient<IStateRepository, StateRepository>();
            services.AddSingleton<IConfiguration>(Configuration);
            services.AddHostedService<BlockchainSyncService>();

            // The event service is registered only when at least one source flag is on, matching
            // the per-source checks inside it.
            if(Constants.syncFootballDataOrg || Constants.syncSofascore)
            {
                services.AddHostedService<PullOracleEventsService>();
            }
        }

        public void Configure(IApplicationBuilder app, IHostingEnvironment env, ILoggerFactory loggerFactory, IApplicationLifetime applicationLifetime)
        {
            // Enum.Parse ignores case here; a missing or unrecognized
            // Logging:File:LogLevel:Default value throws and stops startup.
            var level = (LogLevel)Enum.Parse(typeof(LogLevel), Configuration.GetSection("Logging:File:LogLevel:Default").Value, true);
            string logPath = Path.Combine(Path.Combine(Constants.appDataPath, "Brivaro"), "logs");
            // The {Date} placeholder gives one log file per day under the logs folder, prefixed by
            // Constants.dataPrefix.
            loggerFactory.AddFile(Path.Combine(logPath, Constants.dataPrefix + "{Date}.txt"), level);

            // Migrations run before any middleware is added, so requests never reach an unmigrated
            // database.
            UpdateDatabase(app);

            // Registered first so every /api/ response gets Cache-Control: no-cache before later
            // middleware writes to it.
            app.Use((context, next) =>
            {
                if (context.Request.Path.Value.StartsWith("/api/"))
                {
                    context.Response.Headers.Add("Cache-Control", new[] { "no-cache" });
                }

                return next();
            });
            if (env.IsDevelopment())
            {
                app.UseDeveloperExceptionPage();
            }

            app.UseCors("CorsPolicy");
            app.UseSwagger();
            app.UseSwaggerUI(c =>
            {
                c.SwaggerEndpoint("/swagger/v1/swagger.json", "Brivaro V1");
            });

            app.UseMvc();
            // UseDefaultFiles only rewrites a directory request to its default file, so it must
            // come before UseStaticFiles, which serves it; requests MVC does not handle fall
            // through to both.
            app.UseDefaultFiles(new DefaultFilesOptions { FileProvider = new PhysicalFileProvider(Path.Combine(AppContext.BaseDirectory, "wwwroot")) });
            app.UseStaticFiles(new StaticFileOptions
            {
                FileProvider = new PhysicalFileProvider(
                                Path.Combine(Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().Location).LocalPath), "wwwroot")),
            });
            // Resolved beside the executing assembly, the same base used for static files.
            Constants.BrivaroIpfsSharingTemplatePath = Path.Combine(Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().Location).LocalPath), "ShareBetTemplate");
            app.UseRouting();
            app.UseEndpoints(routes =>
            {
                routes.MapHub<SignalRNotificationHub>("/notifications");
            });
        }

        /// <summary>
        /// A scope is created because the contexts are registered as scoped; each context applies
        /// its pending EF Core migrations and is disposed in turn.
        /// </summary>
        private static void UpdateDatabase(IApplicationBuilder app)
        {
            using (var serviceScope = app.ApplicationServices
                .GetRequiredService<IServiceScopeFactory>().CreateScope())
            {
                using (var context = serviceScope.ServiceProvider.GetService<StorageContext>()) { context.Database.Migrate(); }
                using (var context = serviceScope.ServiceProvider.GetService<WalletContext>()) { context.Database.Migrate(); }
                using (var context = serviceScope.ServiceProvider.GetService<StateContext>()) { context.Database.Migrate(); }
            }
        }
    }
}
