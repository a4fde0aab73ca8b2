/*
 * View model carrying the plugin script URL, empty by default.
 */
namespace Cymevex.Alto.Plugins.Optimizely.Models;

public class CymevexPluginViewModel
{
    public string CymevexScriptUrl { get; set; } = "";
}
