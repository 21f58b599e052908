// The stand-in for the Galrotro server (see README): a small web app on this machine that answers the routes
// the program calls, keeping what it is sent in a LiteDB file.
using GalrotroServer;

GalrotroServerApp.Create(args).Run();

namespace GalrotroServer
{
    public static class GalrotroServerApp
    {
        public static WebApplication Create(string[] args)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
            builder.Services.AddSingleton<ServerStore>();

            var app = builder.Build();
            app.UseMiddleware<BearerAuthentication>();
            app.MapLogin();
            app.MapSync();
            app.MapSetup();
            app.MapQuestion();
            app.MapExamination();
            app.MapAssessment();
            app.MapInventory();
            app.MapSchoolFees();
            app.MapStudents();
            app.MapStaff();
            return app;
        }
    }
}
