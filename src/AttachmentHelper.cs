/*
 * Maps file name extensions to attachment kinds and coarser categories, and formats byte counts as
 * short size strings. GetExtension returns the text after the last dot, GetAttachmentType
 * classifies that bare extension, and GetCategory folds the type into fewer groups; the size
 * formatter is used on its own.
 */
using System;
using System.IO;
using System.Linq;

namespace SolmeTix.Chat
{
public static class AttachmentHelper
    {
        /// <summary>
        /// Expects the extension without its dot and compares it after culture-sensitive
        /// lower-casing, so "JPG" matches but ".jpg" falls through to File; a null extension throws
        /// at ToLower.
        /// </summary>
        public static AttachementType GetAttachmentType(string extension)
            => extension.ToLower() switch
            {
                "jpg" => AttachementType.Image,
                "png" => AttachementType.Image,
                "bmp" => AttachementType.Image,
                "gif" => AttachementType.Image,
                "jpeg" => AttachementType.Image,
                "doc" => AttachementType.Doc,
                "txt" => AttachementType.Doc,
                "docx" => AttachementType.Doc,
                "ppt" => AttachementType.Ppt,
                "pptx" => AttachementType.Ppt,
                "xls" => AttachementType.Xls,
                "xlsx" => AttachementType.Xls,
                "pdf" => AttachementType.Pdf,
                "djvu" => AttachementType.Pdf,
                "zip" => AttachementType.Zip,
                "mov" => AttachementType.Video,
                "mp3" => AttachementType.Audio,
                "aac" => AttachementType.Audio,
                "ac3" => AttachementType.Audio,
                "ogg" => AttachementType.Audio,
                "wav" => AttachementType.Audio,
                "wave" => AttachementType.Audio,
                _ => AttachementType.File
            };

        /// <summary>
        /// Zip, Video and File all reach the default branch and come back as File; djvu counts as a
        /// Document because GetAttachmentType calls it Pdf.
        /// </summary>
        public static AttachmentCategory GetCategory(string extension)
        {
            switch (GetAttachmentType(extension))
            {
                case AttachementType.Image:
                    return AttachmentCategory.Image;
                case AttachementType.Doc:
                case AttachementType.Xls:
                case AttachementType.Ppt:
                case AttachementType.Pdf:
                    return AttachmentCategory.Document;
                case AttachementType.Audio:
                    return AttachmentCategory.Audio;
                default:
                    return AttachmentCategory.File;
            }
        }

        /// <summary>
        /// Each threshold is a power of two, from 2^10 for KB to 2^60 for EB. The value is shifted
        /// right by ten bits less than that power and then divided by 1024, so a fraction survives
        /// until rounding: 3,000,000 bytes takes the MB branch, 3000000 &gt;&gt; 10 = 2929, 2929 /
        /// 1024 ≈ 2.86, shown as "3 MB".
        /// </summary>
        public static string GetSizeReadable(this long i)
        {
            string sign = (i < 0 ? "-" : "");
            double readable = (i < 0 ? -i : i);
            string suffix;
            if (i >= 0x1000000000000000) // Exabyte
            {
                suffix = "EB";
                readable = i >> 50;
            }
            else if (i >= 0x4000000000000) // Petabyte
            {
                suffix = "PB";
                readable = i >> 40;
            }
            else if (i >= 0x10000000000) // Terabyte
            {
                suffix = "TB";
                readable = i >> 30;
            }
            else if (i >= 0x40000000) // Gigabyte
            {
                suffix = "GB";
                readable = i >> 20;
            }
            else if (i >= 0x100000) // Megabyte
            {
                suffix = "MB";
                readable = i >> 10;
            }
            else if (i >= 0x400) // Kilobyte
            {
                suffix = "KB";
                readable = i;
            }
            else
            {
                return i.ToString("0 B"); // Byte
            }

            readable /= 1024;
            // Math.Round rounds halves to even by default, so 1536 bytes (1.5) shows "2 KB" and
            // 2560 bytes (2.5) also shows "2 KB".
            return sign + Math.Round(readable).ToString() + " " + suffix;
        }

        /// <summary>
        /// Splits on every dot, drops empty pieces and returns the last one: "archive.tar.gz" gives
        /// "gz", a name with no dot returns the whole name, and only an empty or all-dot name
        /// yields an empty string.
        /// </summary>
        public static string GetExtension(this string filename)
        {
            var filenameParticles = filename.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
            if (filenameParticles.IsNullOrEmpty())
                return string.Empty;
            return filenameParticles.Last();
        }
    }
}
