// A short host site: starts the content-management stand-in and the add-on the way a host site does.
using Cymevex.Alto.Plugins.Optimizely;
using EPiServer;
using EPiServer.Core;
using EPiServer.Web;
using Example.Models;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddCms();
builder.Services.AddCymevexAltoPlugin();
builder.Services.AddControllersWithViews();

var app = builder.Build();

// The site's own content: the add-on's root folder under global assets (its id is Cymevex:RootFolderId) and one article page.
var repository = app.Services.GetRequiredService<IContentRepository>();
var rootFolder = repository.GetDefault<ContentFolder>(SiteDefinition.Current.GlobalAssetsRoot);
rootFolder.Name = "Cymevex";
repository.Save(rootFolder);
var article = repository.GetDefault<ArticlePage>(ContentReference.RootPage);
article.Name = "Article";
repository.Save(article);

app.UseStaticFiles();
app.UseRouting();
app.UseAuthentication();
app.UseAuthorization();
app.MapControllers();
app.MapControllerRoute("default", "{controller=Home}/{action=Index}/{id?}");
app.MapScheduledJobs();
app.Run();

public partial class Program { }
