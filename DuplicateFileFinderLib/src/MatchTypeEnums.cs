/*
 * Declares four enumerations whose members name file or folder properties to match on, where a
 * multi-property member joins its properties with underscores, such as names plus sizes.
 */
namespace DuplicateFileFinderLib
{
    /// <summary>
    /// With no None member, the default value 0 here is SameFileNames; members follow in groups of
    /// one, two, three and four properties.
    /// </summary>
    public enum MatchTypeFileName
    {
        SameFileNames,
        SameFileExtensions,
        SameDateTime,
        SameFileSizes,

        SameFileNames_SameFileExtensions,
        SameFileNames_SameDateTime,
        SameFileExtensions_SameDateTime,
        SameFileNames_SameFileSizes,
        SameFileExtensions_SameFileSizes,
        SameDateTime_SameFileSizes,

        SameFileNames_SameFileExtensions_SameDateTime,
        SameFileNames_SameFileExtensions_SameFileSizes,
        SameFileNames_SameDateTime_SameFileSizes,
        SameDateTime_SameFileExtensions_SameFileSizes,

        SameFileNames_SameFileExtensions_SameDateTime_SameFileSizes
    }


    /// <summary>
    /// None holds 0, so the default is None, and no member includes file sizes.
    /// </summary>
    public enum MatchTypeSha1Hash
    {
        None,
        SameFileNames,
        SameFileExtensions,
        SameDateTime,

        SameFileNames_SameFileExtensions,
        SameFileNames_SameDateTime,
        SameFileExtensions_SameDateTime,

        SameFileNames_SameFileExtensions_SameDateTime
    }


    /// <summary>
    /// The member list matches MatchTypeSha1Hash, so equal names carry equal numeric values.
    /// </summary>
    public enum MatchTypeByteByte
    {
        None,
        SameFileNames,
        SameFileExtensions,
        SameDateTime,

        SameFileNames_SameFileExtensions,
        SameFileNames_SameDateTime,
        SameFileExtensions_SameDateTime,

        SameFileNames_SameFileExtensions_SameDateTime
    }


    /// <summary>
    /// FolderName_FolderSize combines the two single-criterion members.
    /// </summary>
    public enum FolderMatchType
    {
        None,
        FolderName,
        FolderSize,
        FolderName_FolderSize
    }

}
