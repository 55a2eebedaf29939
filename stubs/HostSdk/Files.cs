// Stand-in for the host platform's file helpers and its server file service
// contract, whose implementation the host hands in.
using System;
using System.Collections.Generic;
using System.IO;

namespace Forguncy.Common
{
    public static class FileUtilities
    {
        /// <summary>
        /// A stored upload name is a GUID, an underscore, then the original name.
        /// </summary>
        public static bool IsUniqueFileName(string fileName)
        {
            return fileName != null && fileName.Length > 37 && fileName[36] == '_' && Guid.TryParseExact(fileName.Substring(0, 36), "D", out _);
        }

        public static void EnsureExistFolder(string folderPath)
        {
            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }
        }
    }
}

namespace ServerDesignerCommon.Services
{
    public interface IServerFileService
    {
        /// <summary>
        /// The full paths of the files an attachment value (stored names joined by '|') names.
        /// </summary>
        IEnumerable<string> GetFilesFromAttachmentValue(string attachmentValue);
    }
}
