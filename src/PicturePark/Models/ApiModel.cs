/*
 * Mirrors one asset record from the library's web API as a tree of plain settable classes rooted
 * at ApiModel, which links file facts, grouped metadata, rights entries, rendered outputs, audit
 * data and owner. No class has logic or a constructor, so whatever fills the tree sets members by
 * name, and anything the input lacks keeps its default: null for strings, arrays and nested
 * objects, and 0, false or DateTime.MinValue for value types. Shapes that repeat at different
 * places are separate numbered classes, so one cannot be passed where another is expected even
 * when their members match.
 */
using System;

namespace Cymevex.Alto.Plugins.Optimizely.PicturePark.Models;

/// <summary>
/// Root of the tree; only content, metadata, outputs, audit, owner, displayValues and activity lead
/// to further declared classes, and the remaining members are strings, string arrays or untyped
/// objects.
/// </summary>
public class ApiModel
{
    public string contentSchemaId { get; set; }
    public string[] layerSchemaIds { get; set; }
    /// <summary>
    /// Typed as object or object[], so any JSON value binds here with no shape checked; readers
    /// must test the runtime type first, and brokenIndirectReferenceIds is a single object, not an
    /// array like its neighbours.
    /// </summary>
    public object[] brokenReferenceIds { get; set; }
    public object brokenIndirectReferenceIds { get; set; }
    public object[] brokenRelationTargetIds { get; set; }
    public Content content { get; set; }
    public Metadata metadata { get; set; }
    public string id { get; set; }
    public string[] contentPermissionSetIds { get; set; }
    /// <summary>
    /// The rendition list is null, not empty, when the key is missing, so check for null before
    /// enumerating or indexing it.
    /// </summary>
    public Output[] outputs { get; set; }
    public object displayContentId { get; set; }
    public object displayContentOutputs { get; set; }
    public Audit audit { get; set; }
    /// <summary>
    /// ownerTokenId is a separate string beside the owner object; nothing in this class ties the
    /// two together or checks that they agree.
    /// </summary>
    public string ownerTokenId { get; set; }
    public Owner owner { get; set; }
    public string contentType { get; set; }
    public Displayvalues displayValues { get; set; }
    public string lifeCycle { get; set; }
    public string[] contentRights { get; set; }
    public Activity activity { get; set; }
    /// <summary>
    /// Declared as object rather than a number, so even a numeric count arrives untyped and the
    /// reader has to convert it.
    /// </summary>
    public object historicVersionCount { get; set; }
}

/// <summary>
/// Facts about the stored file; every numeric and flag member is a value type, so a missing key
/// reads as 0 or false and cannot be told apart from a real zero.
/// </summary>
public class Content
{
    public int width { get; set; }
    public int height { get; set; }
    /// <summary>
    /// Physical sizes and resolutions are single-precision float, which keeps only about seven
    /// significant digits.
    /// </summary>
    public float widthInInch { get; set; }
    public float heightInInch { get; set; }
    public float widthInCm { get; set; }
    public float heightInCm { get; set; }
    public string colorSpace { get; set; }
    public int bitsPerPixel { get; set; }
    public int bitsPerChannel { get; set; }
    public string channels { get; set; }
    public string pixelFormat { get; set; }
    public bool hasAlpha { get; set; }
    public bool isIndexed { get; set; }
    public bool isExtended { get; set; }
    public float horizontalResolution { get; set; }
    public float verticalResolution { get; set; }
    public int totalFrames { get; set; }
    public int totalUnspecifiedTiffExtraChannels { get; set; }
    public bool hasExifData { get; set; }
    public bool hasIptcData { get; set; }
    public bool hasAdobeResourceData { get; set; }
    public bool hasXmpData { get; set; }
    /// <summary>
    /// A long, like fileSizeInBytes below, so files past 2,147,483,647 bytes still load.
    /// </summary>
    public long uncompressedSizeInBytes { get; set; }
    public string fileExtension { get; set; }
    public string fileName { get; set; }
    public string filePath { get; set; }
    /// <summary>
    /// Not nullable, unlike Detail.fileSizeInBytes, so an absent size and a size of 0 look the
    /// same.
    /// </summary>
    public long fileSizeInBytes { get; set; }
    /// <summary>
    /// Kept as plain text; no format or length is checked.
    /// </summary>
    public string sha1Hash { get; set; }
}

/// <summary>
/// Each section is null when its key is absent, and each declares its own numbered _displayValues
/// class.
/// </summary>
public class Metadata
{
    public Basicinformation basicInformation { get; set; }
    public Rightsusage rightsUsage { get; set; }
    public Detailinformationen detailInformationen { get; set; }
    public Imageanalytics imageAnalytics { get; set; }
    public Xmpmetadata xmpMetadata { get; set; }
}

public class Basicinformation
{
    public string autoGeneratedId { get; set; }
    /// <summary>
    /// A non-nullable DateTime, so a missing date reads as DateTime.MinValue rather than null.
    /// </summary>
    public DateTime creationDate { get; set; }
    /// <summary>
    /// A plain bool, so an absent key reads as false.
    /// </summary>
    public bool kiGenertiertesBild { get; set; }
    public string imageOrientation { get; set; }
    public Title title { get; set; }
    public Description description { get; set; }
    public _Displayvalues _displayValues { get; set; }
}

/// <summary>
/// Title declares en besides de and xdefault while Description does not, so an en value under
/// description has no member to bind to.
/// </summary>
public class Title
{
    public string de { get; set; }
    public string xdefault { get; set; }
    public string en { get; set; }
}

public class Description
{
    public string de { get; set; }
    public string xdefault { get; set; }
}

/// <summary>
/// This class, every numbered _Displayvalues class and Displayvalues all declare the same four
/// strings, yet they are distinct types, so shared code must be written per type or map between
/// them.
/// </summary>
public class _Displayvalues
{
    public string detail { get; set; }
    public string list { get; set; }
    public string name { get; set; }
    public string thumbnail { get; set; }
}

public class Rightsusage
{
    public Approvecontentitem approveContentItem { get; set; }
    public bool einverstandniserklarung { get; set; }
    public Copyright[] copyright { get; set; }
    public Copyrightrestrictions copyrightRestrictions { get; set; }
    public Source source { get; set; }
    public Verwendung[] verwendung { get; set; }
    public Fotograph fotograph { get; set; }
    public Einwilligung[] einwilligung { get; set; }
    public _Displayvalues5 _displayValues { get; set; }
}

public class Approvecontentitem
{
    /// <summary>
    /// Non-nullable, so an approval with no timestamp reads as DateTime.MinValue.
    /// </summary>
    public DateTime triggeredOn { get; set; }
    public Triggeredby triggeredBy { get; set; }
}

/// <summary>
/// Triggeredby, Createdbyuser, Modifiedbyuser and Owner declare the same five members but are
/// separate classes, so a helper for one will not accept the others.
/// </summary>
public class Triggeredby
{
    public string id { get; set; }
    public string firstName { get; set; }
    public string lastName { get; set; }
    public string emailAddress { get; set; }
    public bool isDeleted { get; set; }
}

public class Copyrightrestrictions
{
    public string de { get; set; }
    public string xdefault { get; set; }
}

public class Source
{
    public string de { get; set; }
    public string xdefault { get; set; }
}

/// <summary>
/// A referenced item identified by _refId and _schemaId; classifications opens the first of three
/// parallel chains, Classification, then Classificationclassificationsbroader, then
/// Classificationclassificationsbroader1.
/// </summary>
public class Fotograph
{
    public string _refId { get; set; }
    public Name name { get; set; }
    public Classification[] classifications { get; set; }
    public string _schemaId { get; set; }
    public _Displayvalues1 _displayValues { get; set; }
}

public class Name
{
    public string de { get; set; }
    public string xdefault { get; set; }
}

public class _Displayvalues1
{
    public string detail { get; set; }
    public string list { get; set; }
    public string name { get; set; }
    public string thumbnail { get; set; }
}

/// <summary>
/// Each level of the chain holds an array of the next level, and each array is null when its key is
/// absent.
/// </summary>
public class Classification
{
    public string _refId { get; set; }
    public Name1 name { get; set; }
    public Classificationclassificationsbroader[] classificationClassificationsBroader { get; set; }
    public string _schemaId { get; set; }
    public _Displayvalues2 _displayValues { get; set; }
}

public class Name1
{
    public string de { get; set; }
    public string xdefault { get; set; }
}

public class _Displayvalues2
{
    public string detail { get; set; }
    public string list { get; set; }
    public string name { get; set; }
    public string thumbnail { get; set; }
}

/// <summary>
/// In all three chains only this middle level carries a description; the first and last levels have
/// just a name.
/// </summary>
public class Classificationclassificationsbroader
{
    public string _refId { get; set; }
    public Name2 name { get; set; }
    public Description1 description { get; set; }
    public Classificationclassificationsbroader1[] classificationClassificationsBroader { get; set; }
    public string _schemaId { get; set; }
    public _Displayvalues3 _displayValues { get; set; }
}

public class Name2
{
    public string de { get; set; }
    public string xdefault { get; set; }
}

public class Description1
{
    public string de { get; set; }
    public string xdefault { get; set; }
}

public class _Displayvalues3
{
    public string detail { get; set; }
    public string list { get; set; }
    public string name { get; set; }
    public string thumbnail { get; set; }
}

/// <summary>
/// Last level of the first chain: it has no classificationClassificationsBroader member, so nesting
/// deeper than three levels has nothing to bind to.
/// </summary>
public class Classificationclassificationsbroader1
{
    public string _refId { get; set; }
    public Name3 name { get; set; }
    public string _schemaId { get; set; }
    public _Displayvalues4 _displayValues { get; set; }
}

public class Name3
{
    public string de { get; set; }
    public string xdefault { get; set; }
}

public class _Displayvalues4
{
    public string detail { get; set; }
    public string list { get; set; }
    public string name { get; set; }
    public string thumbnail { get; set; }
}

public class _Displayvalues5
{
    public string detail { get; set; }
    public string list { get; set; }
    public string name { get; set; }
    public string thumbnail { get; set; }
}

/// <summary>
/// Same members as a Fotograph entry plus a description; classifications starts the second chain,
/// Classification1, then Classificationclassificationsbroader2, then
/// Classificationclassificationsbroader3, with its own numbered types.
/// </summary>
public class Copyright
{
    public string _refId { get; set; }
    public Name4 name { get; set; }
    public Description2 description { get; set; }
    public Classification1[] classifications { get; set; }
    public string _schemaId { get; set; }
    public _Displayvalues6 _displayValues { get; set; }
}

public class Name4
{
    public string de { get; set; }
    public string xdefault { get; set; }
}

public class Description2
{
    public string de { get; set; }
    public string xdefault { get; set; }
}

public class _Displayvalues6
{
    public string detail { get; set; }
    public string list { get; set; }
    public string name { get; set; }
    public string thumbnail { get; set; }
}

public class Classification1
{
    public string _refId { get; set; }
    public Name5 name { get; set; }
    /// <summary>
    /// Middle of the second chain; its members repeat the first chain's layout level by level.
    /// </summary>
    public Classificationclassificationsbroader2[] classificationClassificationsBroader { get; set; }
    public string _schemaId { get; set; }
    public _Displayvalues7 _displayValues { get; set; }
}

public class Name5
{
    public string de { get; set; }
    public string xdefault { get; set; }
}

public class _Displayvalues7
{
    public string detail { get; set; }
    public string list { get; set; }
    public string name { get; set; }
    public string thumbnail { get; set; }
}

public class Classificationclassificationsbroader2
{
    public string _refId { get; set; }
    public Name6 name { get; set; }
    public Description3 description { get; set; }
    public Classificationclassificationsbroader3[] classificationClassificationsBroader { get; set; }
    public string _schemaId { get; set; }
    public _Displayvalues8 _displayValues { get; set; }
}

public class Name6
{
    public string de { get; set; }
    public string xdefault { get; set; }
}

public class Description3
{
    public string de { get; set; }
    public string xdefault { get; set; }
}

public class _Displayvalues8
{
    public string detail { get; set; }
    public string list { get; set; }
    public string name { get; set; }
    public string thumbnail { get; set; }
}

/// <summary>
/// Ends the second chain with no broader array, so it stops at three levels like the first.
/// </summary>
public class Classificationclassificationsbroader3
{
    public string _refId { get; set; }
    public Name7 name { get; set; }
    public string _schemaId { get; set; }
    public _Displayvalues9 _displayValues { get; set; }
}

public class Name7
{
    public string de { get; set; }
    public string xdefault { get; set; }
}

public class _Displayvalues9
{
    public string detail { get; set; }
    public string list { get; set; }
    public string name { get; set; }
    public string thumbnail { get; set; }
}

/// <summary>
/// classifications here starts the third chain, Classification2, then
/// Classificationclassificationsbroader4, then Classificationclassificationsbroader5.
/// </summary>
public class Verwendung
{
    public string _refId { get; set; }
    public Name8 name { get; set; }
    public Classification2[] classifications { get; set; }
    public string _schemaId { get; set; }
    public _Displayvalues10 _displayValues { get; set; }
}

/// <summary>
/// Name8 and Name9 declare en alongside de and xdefault; every other Name class has only de and
/// xdefault, so an en key on those is not kept.
/// </summary>
public class Name8
{
    public string de { get; set; }
    public string en { get; set; }
    public string xdefault { get; set; }
}

public class _Displayvalues10
{
    public string detail { get; set; }
    public string list { get; set; }
    public string name { get; set; }
    public string thumbnail { get; set; }
}

public class Classification2
{
    public string _refId { get; set; }
    public Name9 name { get; set; }
    public Classificationclassificationsbroader4[] classificationClassificationsBroader { get; set; }
    public string _schemaId { get; set; }
    public _Displayvalues11 _displayValues { get; set; }
}

public class Name9
{
    public string en { get; set; }
    public string de { get; set; }
    public string xdefault { get; set; }
}

public class _Displayvalues11
{
    public string detail { get; set; }
    public string list { get; set; }
    public string name { get; set; }
    public string thumbnail { get; set; }
}

public class Classificationclassificationsbroader4
{
    public string _refId { get; set; }
    public Name10 name { get; set; }
    public Description4 description { get; set; }
    public Classificationclassificationsbroader5[] classificationClassificationsBroader { get; set; }
    public string _schemaId { get; set; }
    public _Displayvalues12 _displayValues { get; set; }
}

public class Name10
{
    public string de { get; set; }
    public string xdefault { get; set; }
}

public class Description4
{
    public string de { get; set; }
    public string xdefault { get; set; }
}

public class _Displayvalues12
{
    public string detail { get; set; }
    public string list { get; set; }
    public string name { get; set; }
    public string thumbnail { get; set; }
}

/// <summary>
/// Ends the third chain with no broader array, matching the other two.
/// </summary>
public class Classificationclassificationsbroader5
{
    public string _refId { get; set; }
    public Name11 name { get; set; }
    public string _schemaId { get; set; }
    public _Displayvalues13 _displayValues { get; set; }
}

public class Name11
{
    public string de { get; set; }
    public string xdefault { get; set; }
}

public class _Displayvalues13
{
    public string detail { get; set; }
    public string list { get; set; }
    public string name { get; set; }
    public string thumbnail { get; set; }
}

/// <summary>
/// Holds an array of Person records plus a nested einwilligung array whose entries carry only
/// string identifiers of a relation, not the related item itself.
/// </summary>
public class Einwilligung
{
    public string _refId { get; set; }
    public Person[] person { get; set; }
    public Description5 description { get; set; }
    public Einwilligung1[] einwilligung { get; set; }
    public string _schemaId { get; set; }
    public _Displayvalues14 _displayValues { get; set; }
}

public class Description5
{
    public string de { get; set; }
    public string xdefault { get; set; }
}

public class _Displayvalues14
{
    public string detail { get; set; }
    public string list { get; set; }
    public string name { get; set; }
    public string thumbnail { get; set; }
}

public class Person
{
    public string _refId { get; set; }
    public string givenName { get; set; }
    public string familyName { get; set; }
    /// <summary>
    /// fullName is an independent string; nothing here derives it from givenName and familyName.
    /// </summary>
    public string fullName { get; set; }
    public string _schemaId { get; set; }
    public _Displayvalues15 _displayValues { get; set; }
}

public class _Displayvalues15
{
    public string detail { get; set; }
    public string list { get; set; }
    public string name { get; set; }
    public string thumbnail { get; set; }
}

public class Einwilligung1
{
    public string _relationType { get; set; }
    public string _sourceDocType { get; set; }
    public string _targetDocType { get; set; }
    /// <summary>
    /// Only the identifier of the target is kept; the target's content is not part of this tree.
    /// </summary>
    public string _targetId { get; set; }
}

/// <summary>
/// Declares only _displayValues, so any other key in this section has no member to bind to.
/// </summary>
public class Detailinformationen
{
    public _Displayvalues16 _displayValues { get; set; }
}

public class _Displayvalues16
{
    public string detail { get; set; }
    public string list { get; set; }
    public string name { get; set; }
    public string thumbnail { get; set; }
}

public class Imageanalytics
{
    /// <summary>
    /// Each focal point has a float confidenceLevel and an array of Position values rather than a
    /// single position.
    /// </summary>
    public Focalpoint[] focalPoints { get; set; }
    public _Displayvalues17 _displayValues { get; set; }
}

public class _Displayvalues17
{
    public string detail { get; set; }
    public string list { get; set; }
    public string name { get; set; }
    public string thumbnail { get; set; }
}

public class Focalpoint
{
    public string identifier { get; set; }
    /// <summary>
    /// Source1 is a referenced item whose own source member is Source2, which unlike Source also
    /// declares en.
    /// </summary>
    public Source1 source { get; set; }
    public float confidenceLevel { get; set; }
    public Position[] position { get; set; }
    public _Displayvalues19 _displayValues { get; set; }
}

public class Source1
{
    public string _refId { get; set; }
    public Source2 source { get; set; }
    public string _schemaId { get; set; }
    public _Displayvalues18 _displayValues { get; set; }
}

public class Source2
{
    public string en { get; set; }
    public string de { get; set; }
    public string xdefault { get; set; }
}

public class _Displayvalues18
{
    public string detail { get; set; }
    public string list { get; set; }
    public string name { get; set; }
    public string thumbnail { get; set; }
}

/// <summary>
/// Members are declared in a different order than in most _Displayvalues classes; binding goes by
/// name, so the order has no effect.
/// </summary>
public class _Displayvalues19
{
    public string thumbnail { get; set; }
    public string list { get; set; }
    public string detail { get; set; }
    public string name { get; set; }
}

public class Position
{
    /// <summary>
    /// Both float members read as 0 when absent, so an absent value and a real 0 look the same.
    /// </summary>
    public float x { get; set; }
    public float y { get; set; }
    public _Displayvalues20 _displayValues { get; set; }
}

public class _Displayvalues20
{
    public string thumbnail { get; set; }
    public string list { get; set; }
    public string detail { get; set; }
    public string name { get; set; }
}

public class Xmpmetadata
{
    public Tiff tiff { get; set; }
    public _Displayvalues22 _displayValues { get; set; }
}

public class Tiff
{
    /// <summary>
    /// An int array, null when absent, not a single count.
    /// </summary>
    public int[] bitsPerSample { get; set; }
    public int imageLength { get; set; }
    public int imageWidth { get; set; }
    public string resolutionUnit { get; set; }
    /// <summary>
    /// Resolutions and subsampling stay strings here, unlike the float resolutions in Content, so
    /// they must be parsed before any arithmetic.
    /// </summary>
    public string xResolution { get; set; }
    public string yResolution { get; set; }
    public string yCbCrSubSampling { get; set; }
    public _Displayvalues21 _displayValues { get; set; }
}

public class _Displayvalues21
{
    public string thumbnail { get; set; }
    public string list { get; set; }
    public string detail { get; set; }
    public string name { get; set; }
}

public class _Displayvalues22
{
    public string detail { get; set; }
    public string list { get; set; }
    public string name { get; set; }
    public string thumbnail { get; set; }
}

/// <summary>
/// creationDate and modificationDate here and in Activity are separate non-nullable DateTime pairs;
/// a missing one reads as DateTime.MinValue.
/// </summary>
public class Audit
{
    public DateTime creationDate { get; set; }
    public DateTime modificationDate { get; set; }
    public Createdbyuser createdByUser { get; set; }
    public Modifiedbyuser modifiedByUser { get; set; }
}

public class Createdbyuser
{
    public string id { get; set; }
    public string firstName { get; set; }
    public string lastName { get; set; }
    public string emailAddress { get; set; }
    public bool isDeleted { get; set; }
}

public class Modifiedbyuser
{
    public string id { get; set; }
    public string firstName { get; set; }
    public string lastName { get; set; }
    public string emailAddress { get; set; }
    public bool isDeleted { get; set; }
}

public class Owner
{
    public string id { get; set; }
    public string firstName { get; set; }
    public string lastName { get; set; }
    public string emailAddress { get; set; }
    public bool isDeleted { get; set; }
}

public class Displayvalues
{
    public string detail { get; set; }
    public string list { get; set; }
    public string name { get; set; }
    public string thumbnail { get; set; }
}

public class Activity
{
    public DateTime creationDate { get; set; }
    public DateTime modificationDate { get; set; }
}

/// <summary>
/// One rendition entry of an asset; detail is null when the rendition carries no detail object.
/// </summary>
public class Output
{
    public string kind { get; set; }
    public string id { get; set; }
    public string outputFormatId { get; set; }
    public string outputFormatCategory { get; set; }
    public string contentId { get; set; }
    public string renderingState { get; set; }
    /// <summary>
    /// Both rendering states are free strings with no enumeration, so callers compare text and must
    /// decide which of the two to read.
    /// </summary>
    public string renderingStateV2 { get; set; }
    public string availabilityState { get; set; }
    public Detail detail { get; set; }
    /// <summary>
    /// An object rather than a DateTime, so any JSON value binds here, including null.
    /// </summary>
    public object backupTimestamp { get; set; }
    /// <summary>
    /// Value types: a missing count or version reads as 0.
    /// </summary>
    public int attemptsLeft { get; set; }
    public int fileVersion { get; set; }
    public bool dynamicRendering { get; set; }
}

public class Detail
{
    public string kind { get; set; }
    public int width { get; set; }
    public int height { get; set; }
    public string fileExtension { get; set; }
    /// <summary>
    /// filePath is object here but string in Content, so the two cannot be assigned to each other
    /// without conversion.
    /// </summary>
    public object filePath { get; set; }
    /// <summary>
    /// long? is null when the key is missing or null, which Content.fileSizeInBytes cannot express.
    /// </summary>
    public long? fileSizeInBytes { get; set; }
    public string sha1Hash { get; set; }
    public string originalFileName { get; set; }
}
