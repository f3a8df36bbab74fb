/*
 * Checks how AttachmentHelper maps an extension to a type and a category, how sizes read, and how
 * GetExtension takes a file name apart.
 */
using Xunit;

namespace SolmeTix.Chat.Tests
{
    public class AttachmentHelperTests
    {
        /// <summary>
        /// Case does not matter, video falls in the File category, and an unknown extension gives
        /// File for both.
        /// </summary>
        [Theory]
        [InlineData("PNG", AttachementType.Image, AttachmentCategory.Image)]
        [InlineData("docx", AttachementType.Doc, AttachmentCategory.Document)]
        [InlineData("mp3", AttachementType.Audio, AttachmentCategory.Audio)]
        [InlineData("zip", AttachementType.Zip, AttachmentCategory.File)]
        [InlineData("mov", AttachementType.Video, AttachmentCategory.File)]
        [InlineData("xyz", AttachementType.File, AttachmentCategory.File)]
        public void ExtensionGivesTypeAndCategory(string extension, AttachementType type, AttachmentCategory category)
        {
            Assert.Equal(type, AttachmentHelper.GetAttachmentType(extension));
            Assert.Equal(category, AttachmentHelper.GetCategory(extension));
        }

        /// <summary>
        /// Units step by 1024 and show as whole numbers: 1536 bytes is 1.5 KB and reads 2 KB; a
        /// negative size keeps its sign in bytes.
        /// </summary>
        [Theory]
        [InlineData(5, "5 B")]
        [InlineData(-5, "-5 B")]
        [InlineData(1536, "2 KB")]
        [InlineData(5L << 30, "5 GB")]
        public void SizeIsReadable(long size, string readable) => Assert.Equal(readable, size.GetSizeReadable());

        /// <summary>
        /// Empty pieces are skipped, so a trailing dot is ignored; a name without a dot is its own
        /// extension, and an empty name gives an empty one.
        /// </summary>
        [Theory]
        [InlineData("a..pdf.", "pdf")]
        [InlineData("name", "name")]
        [InlineData("", "")]
        public void ExtensionIsTheLastPieceAfterADot(string filename, string extension) => Assert.Equal(extension, filename.GetExtension());
    }
}
