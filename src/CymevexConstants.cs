/*
 * Shared string keys and defaults for the plugin: names of plugin settings, the editor image
 * width, the default download and preview content selection names, and keys for extra view data
 * given to rendering.
 */
namespace Cymevex.Alto.Plugins.Optimizely;

public static class CymevexConstants
{
    public const string PluginName = "cymevexAlto";

    public static class Plugin
    {
        public const string InstanceUrl = "InstanceUrl";
        public const string Version = "pluginVersion";
        public const string Path = "pluginPath";
        public const string IconPath = "pluginIconPath";
        public const string DisableDefaultMediaSelector = "DisableDefaultMediaSelector";
        public const string ImageWidth = "imageWidth";
    }

    /// <summary>
    /// Default image width when rendering Cymevex images in the TinyMCE editor
    /// </summary>
    public const int DefaultTinyMceImageWidth = 1000;

    /// <summary>
    /// Content selection names that are used when no other selection name is given for the download
    /// or preview output.
    /// </summary>
    public const string DefaultDownloadContentSelectionName = "Original";
    public const string DefaultPreviewContentSelectionName = "Preview";

    /// <summary>
    /// View data keys. MediaOptionsPropertyNames holds the property names used within the
    /// MediaOptions entry.
    /// </summary>
    public static class AdditionalViewData
    {
        public const string Attributes = "Attributes";
        public const string QueryStrings = "QueryStrings";
        public const string QueryParameters = "QueryParameters";
        public const string MediaOptions = "MediaOptions";

        public static class MediaOptionsPropertyNames
        {
            public const string UseCdnUrl = "UseCdnUrl";
            public const string Width = "Width";
        }
    }
}
