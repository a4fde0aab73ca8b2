/*
 * Declares the Cymevex property group for the CMS editor through GroupDefinitions.
 */
using EPiServer.DataAnnotations;
using System.ComponentModel.DataAnnotations;

namespace Cymevex.Alto.Plugins.Optimizely.Models;

[GroupDefinitions]
public class CymevexGroupNames
{
    [Display(GroupName = Cymevex)]
    public const string Cymevex = "Cymevex";
}
