/*
 * Names of the related data the content API can resolve. ApiOptions.ResolveBehaviors by default
 * requests the first fourteen and leaves the last four out.
 */
namespace Cymevex.Alto.Plugins.Optimizely.PicturePark.Apis.Contents;

public enum ContentResolveBehavior
{
    Content,
    LinkedListItems,
    Metadata,
    Outputs,
    InnerDisplayValueThumbnail,
    InnerDisplayValueList,
    InnerDisplayValueDetail,
    InnerDisplayValueName,
    Owner,
    Permissions,
    OuterDisplayValueThumbnail,
    OuterDisplayValueList,
    OuterDisplayValueDetail,
    OuterDisplayValueName,
    HistoricVersionCount,
    DynamicViewFields,
    DynamicViewFieldsWithHasItems,
    DisplayContentOutputs
}
