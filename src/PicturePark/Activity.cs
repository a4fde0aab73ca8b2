/*
 * Holds the creation and modification dates from an asset's activity JSON.
 */
using System;

namespace Cymevex.Alto.Plugins.Optimizely.PicturePark;

public class Activity
{
    public DateTime creationDate { get; set; }
    public DateTime modificationDate { get; set; }
}
