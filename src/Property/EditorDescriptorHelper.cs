using System;
using System.Collections.Generic;
using System.Linq;
using EPiServer.Logging;
using EPiServer.Shell;
using EPiServer.Shell.ObjectEditing;
using Cymevex.Alto.Plugins.Optimizely.Configuration;

namespace Cymevex.Alto.Plugins.Optimizely.Property;

/// <summary>
/// A helper class to modify the editor metadata of a property to enable the CymeVex UI from the server-side.
/// </summary>
public static class EditorDescriptorHelper
{
    /// <summary>
    /// Adds the CymeVex UI configuration to the editor configuration of the given metadata.
    /// </summary>
    /// <param name="cymevexOptions">The configured CymeVex options.</param>
    /// <param name="metadata">An <see cref="ExtendedMetadata"/> object.</param>
    /// <param name="attributes">The attributes of the property.</param>
    public static bool ModifyMetadata(CymevexOptions cymevexOptions, ExtendedMetadata metadata, IEnumerable<Attribute> attributes)
    {
        var attList = attributes.ToList();

        if (!cymevexOptions.EnableOnAllMedia && !attList.OfType<CymevexConfigurationAttribute>().Any())
        {
            return false;
        }

        try
        {
            var pluginPath = Paths.ToResource(typeof(EditorDescriptorHelper), "");
            var pluginIconPath = $"{pluginPath + VersionResolver.Resolve(false)}/";

            metadata.EditorConfiguration.TryAdd(CymevexConstants.Plugin.InstanceUrl, cymevexOptions.InstanceUrl);
            metadata.EditorConfiguration.TryAdd(CymevexConstants.Plugin.Version, VersionResolver.Resolve(true));
            metadata.EditorConfiguration.TryAdd(CymevexConstants.Plugin.Path, pluginPath);
            metadata.EditorConfiguration.TryAdd(CymevexConstants.Plugin.IconPath, pluginIconPath + "ClientResources/plugin/favicon.ico");
            metadata.EditorConfiguration.TryAdd(CymevexConstants.Plugin.DisableDefaultMediaSelector, GetConfiguration(attList, p => p.DisableDefaultMediaSelector.ToString(), cymevexOptions.DisableDefaultMediaSelector.ToString()));
            metadata.EditorConfiguration.TryAdd(CymevexConstants.Plugin.ImageWidth, GetConfiguration(attList, p => p.ImageWidth.ToString(), cymevexOptions.DefaultTinyMceImageWidth.ToString()));
        }
        catch (ArgumentException e)
        {
            LogManager.GetLogger().Error("Is Cymevex really configured? " + e.Message, e);
            return false;
        }

        return true;
    }

    private static string GetConfiguration(IEnumerable<Attribute> att, Func<CymevexConfigurationAttribute, string> selector, string defaultValue)
    {
        return ConfigurationRetrieve(att, selector) ?? defaultValue;
    }

    public static string ConfigurationRetrieve(IEnumerable<Attribute> att, Func<CymevexConfigurationAttribute, string> selector)
    {
        return att.OfType<CymevexConfigurationAttribute>().Select(selector).FirstOrDefault();
    }
}
