/*
 * Shared string constants naming the metadata keys for upload date and hash.
 */
namespace Daltarix.xrMIVIZA.Domain.Constants
{
    public static class GameCloudConstants
    {
        public const string UploadDateMetaDataKey = "uploadDate";
        public const string HashMetaKey = "hash";
    }
}
