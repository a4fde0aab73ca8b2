/*
 * Adds the asset service's address and an image width to the rich-text editor settings of
 * XhtmlString properties, both with and without the CymevexAltoXhtmlString UI hint. The
 * constructor reads the required options once. ModifyMetadata lets the base descriptor build the
 * settings dictionary if it is missing, then writes the two values. The width comes from the first
 * CymevexConfigurationAttribute on the property, or from the configured default if there is none.
 */
using EPiServer.Cms.TinyMce.Core;
using EPiServer.Core;
using EPiServer.Logging;
using EPiServer.ServiceLocation;
using EPiServer.Shell.ObjectEditing;
using EPiServer.Shell.ObjectEditing.EditorDescriptors;
using Cymevex.Alto.Plugins.Optimizely.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cymevex.Alto.Plugins.Optimizely.Property
{
    [EditorDescriptorRegistration(
        TargetType = typeof(XhtmlString),
        EditorDescriptorBehavior = EditorDescriptorBehavior.OverrideDefault)]
    [EditorDescriptorRegistration(
        TargetType = typeof(XhtmlString),
        UIHint = AltoUiHint.XhtmlString,
        EditorDescriptorBehavior = EditorDescriptorBehavior.OverrideDefault)]
    public class CymevexXhtmlStringEditorDescriptor : XhtmlStringEditorDescriptor
    {
        private readonly CymevexOptions _cymevexOptions;

        public CymevexXhtmlStringEditorDescriptor(
            ICymevexOptionsManager cymevexOptionsManager,
            ServiceAccessor<TinyMceConfiguration> config) : base(config)
        {
            _cymevexOptions = cymevexOptionsManager.GetRequiredOptions();
        }

        public override void ModifyMetadata(ExtendedMetadata metadata, IEnumerable<Attribute> attributes)
        {
            // Required by CMS
            if (!metadata.EditorConfiguration.ContainsKey("settings"))
            {
                base.ModifyMetadata(metadata, attributes);
            }

            if (!metadata.EditorConfiguration.ContainsKey("settings"))
            {
                return;
            }

            // Only a Dictionary<string, object> is edited; a settings value of any other type is
            // left unchanged and only logged.
            if (metadata.EditorConfiguration["settings"] is Dictionary<string, object> config)
            {
                config[CymevexConstants.Plugin.InstanceUrl] = _cymevexOptions.InstanceUrl;
                // A property marked with a CymevexConfigurationAttribute whose ImageWidth is 400
                // gets "400"; a property without the attribute gets DefaultTinyMceImageWidth as a
                // string.
                config[CymevexConstants.Plugin.ImageWidth] = GetConfiguration(attributes, p => p.ImageWidth.ToString(), _cymevexOptions.DefaultTinyMceImageWidth.ToString());
                return;
            }
            LogManager.GetLogger().Information($"CymevexXhtmlStringEditorDescriptor for '{metadata.DisplayName}' - EditorConfiguration settings for editor not found");
        }

        private static string GetConfiguration(IEnumerable<Attribute> att, Func<CymevexConfigurationAttribute, string> selector, string defaultValue)
        {
            return ConfigurationRetrieve(att, selector) ?? defaultValue;
        }

        /// <summary>
        /// Returns null when no CymevexConfigurationAttribute is present, which GetConfiguration
        /// replaces with the default; when there are several, only the first in enumeration order
        /// counts.
        /// </summary>
        public static string? ConfigurationRetrieve(IEnumerable<Attribute> att, Func<CymevexConfigurationAttribute, string> selector)
        {
            return att.OfType<CymevexConfigurationAttribute>().Select(selector).FirstOrDefault();
        }
    }
}
