/*
 * Lists the attachment types and categories that AttachmentHelper maps file extensions to.
 */
namespace SolmeTix.Chat
{
    public enum AttachementType
    {
        Image,
        Doc,
        Ppt,
        Xls,
        Pdf,
        Zip,
        Video,
        Audio,
        File
    }

    public enum AttachmentCategory
    {
        Image,
        Document,
        Audio,
        File
    }
}
