/*
 * Provides server-side commands that delete, copy, move, rename, inspect, download, write, list,
 * read attachment files and zip. Each command evaluates its formula properties through the
 * IServerCommandExecuteContext when it runs. It then acts through System.IO, ZipFile or the
 * platform's file service. Most commands derive from FileOperateCommandBase, which fixes the scope
 * to the server and supplies existence checks that throw with the full path. DownloadFileCommand
 * instead derives from Command directly and runs asynchronously, reusing the static file check.
 * Commands that produce a value store it in dataContext.Parameters under ToParameterName and
 * declare that parameter through GetGenerateParams.
 */
using GrapeCity.Forguncy.Commands;
using GrapeCity.Forguncy.Plugin;
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.ComponentModel;
using OperateFilesCommand.Properties;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Collections.Generic;
using ServerDesignerCommon;
using Forguncy.Common;
using System.Runtime.InteropServices.ComTypes;
using System.IO.Compression;
using Newtonsoft.Json;
using Microsoft.Extensions.Primitives;
using ServerDesignerCommon.Services;

namespace OperateFilesCommand
{

    /// <summary>
    /// Shared base for the synchronous file commands; the resource key gives them all one designer
    /// category.
    /// </summary>
    [ResourcesCategory("OperateFilesCommand_File")]
    public abstract class FileOperateCommandBase : Command, ICommandExecutableInServerSide
    {
        /// <summary>
        /// Each derived command does its whole server-side run here and returns an empty
        /// ExecuteResult on success.
        /// </summary>
        public abstract ExecuteResult Execute(IServerCommandExecuteContext dataContext);
        /// <summary>
        /// Fixed to Server for every derived command, since the paths they evaluate refer to the
        /// server's file system.
        /// </summary>
        public override CommandScope GetCommandScope()
        {
            return CommandScope.Server;
        }

        /// <summary>
        /// Public and static so that DownloadFileCommand, which does not inherit this class, can
        /// use it. Relative paths appear as full paths in both the message and the exception's
        /// FileName, resolved against the process's current directory. A null path fails
        /// File.Exists, and Path.GetFullPath then throws ArgumentNullException instead of
        /// FileNotFoundException.
        /// </summary>
        public static void CheckFileExist(string filePath)
        {
            if (!File.Exists(filePath))
            {
                throw new FileNotFoundException(string.Format(Resources.CantFindFile, Path.GetFullPath(filePath)), Path.GetFullPath(filePath));
            }
        }

        /// <summary>
        /// Folder counterpart of CheckFileExist; here the full path appears only in the exception
        /// message.
        /// </summary>
        protected void CheckFolderExist(string folderPath)
        {
            if (!Directory.Exists(folderPath))
            {
                throw new DirectoryNotFoundException(string.Format(Resources.CantFindFolder, Path.GetFullPath(folderPath)));
            }
        }
    }

    /// <summary>
    /// Checks that the file exists before deleting it, because File.Delete on a missing file
    /// returns without error and the command would otherwise succeed silently.
    /// </summary>
    [OrderWeight(1)]
    [Icon("pack://application:,,,/OperateFilesCommand;component/Resources/deletefile.png")]
    public class DeleteFileCommand : FileOperateCommandBase
    {
        [FormulaProperty]
        [SearchableProperty]
        [Required]
        [ResourcesDisplayName("DownloadFileCommand_FilePath")]
        public object FilePath { get; set; }

        public override ExecuteResult Execute(IServerCommandExecuteContext dataContext)
        {
            // A formula that yields null leaves path null, and CheckFileExist then throws before
            // anything is deleted.
            string path = dataContext.EvaluateFormula(this.FilePath)?.ToString();
            CheckFileExist(path);
            File.Delete(path);
            return new ExecuteResult();
        }

        public override string ToString()
        {
            return Resources.DeleteFileCommand_DisplayName;
        }
    }

    [Icon("pack://application:,,,/OperateFilesCommand;component/Resources/copyFile.png")]
    [OrderWeight(2)]
    public class CopyFileCommand : FileOperateCommandBase
    {
        [FormulaProperty]
        [SearchableProperty]
        [Required]
        [ResourcesDisplayName("DownloadFileCommand_FilePath")]
        public object FilePath { get; set; }

        [FormulaProperty]
        [SearchableProperty]
        [Required]
        [ResourcesDisplayName("DownloadFileCommand_TargetFolderPath")]
        public object TargetFolderPath { get; set; }

        public override ExecuteResult Execute(IServerCommandExecuteContext dataContext)
        {
            string path = dataContext.EvaluateFormula(this.FilePath)?.ToString();
            string targetPath = dataContext.EvaluateFormula(this.TargetFolderPath)?.ToString();
            string realName = Path.GetFileName(path);
            // When FileUtilities.IsUniqueFileName accepts the name, its first 37 characters are
            // dropped and the rest becomes the target name; any other name is kept unchanged.
            if (FileUtilities.IsUniqueFileName(realName))
            {
                realName = realName.Substring(37);
            }
            // The source is checked before the target folder is prepared, so a missing source
            // leaves no new folder behind.
            CheckFileExist(path);
            FileUtilities.EnsureExistFolder(targetPath);
            // Overwrite is true, so a file of the same name in the target folder is replaced.
            // Example: C:\in\report.pdf copied to D:\out gives D:\out\report.pdf.
            File.Copy(path, Path.Combine(targetPath, realName), true);
            return new ExecuteResult();
        }

        public override string ToString()
        {
            return Resources.CopyFileCommand_DisplayName;
        }
    }

    [Icon("pack://application:,,,/OperateFilesCommand;component/Resources/moveFile.png")]
    [OrderWeight(3)]
    public class MoveFileCommand : FileOperateCommandBase
    {
        [FormulaProperty]
        [SearchableProperty]
        [Required]
        [ResourcesDisplayName("DownloadFileCommand_FilePath")]
        public object FilePath { get; set; }

        [FormulaProperty]
        [SearchableProperty]
        [Required]
        [ResourcesDisplayName("DownloadFileCommand_TargetFolderPath")]
        public object TargetFolderPath { get; set; }

        public override ExecuteResult Execute(IServerCommandExecuteContext dataContext)
        {
            string path = dataContext.EvaluateFormula(this.FilePath)?.ToString();
            string targetPath = dataContext.EvaluateFormula(this.TargetFolderPath)?.ToString();
            string realName = Path.GetFileName(path);
            // Handles names the same way as CopyFileCommand.
            if (FileUtilities.IsUniqueFileName(realName))
            {
                realName = realName.Substring(37);
            }
            CheckFileExist(path);
            FileUtilities.EnsureExistFolder(targetPath);
            // File.Move is called without an overwrite flag, so an existing file of that name in
            // the target folder makes it throw IOException and the source stays where it is.
            File.Move(path, Path.Combine(targetPath, realName));
            return new ExecuteResult();
        }

        public override string ToString()
        {
            return Resources.MoveFileCommand_DisplayName;
        }
    }

    [Icon("pack://application:,,,/OperateFilesCommand;component/Resources/rename.png")]
    [OrderWeight(4)]
    public class RenameFileCommand : FileOperateCommandBase
    {
        [FormulaProperty]
        [SearchableProperty]
        [Required]
        [ResourcesDisplayName("DownloadFileCommand_FilePath")]
        public object FilePath { get; set; }

        [FormulaProperty]
        [SearchableProperty]
        [Required]
        [ResourcesDisplayName("DownloadFileCommand_NewFileName")]
        public object NewName { get; set; }

        public override ExecuteResult Execute(IServerCommandExecuteContext dataContext)
        {
            string path = dataContext.EvaluateFormula(this.FilePath)?.ToString();
            string newName = dataContext.EvaluateFormula(this.NewName)?.ToString();
            CheckFileExist(path);
            // The new name is combined with the source's directory, so only the name changes.
            // Example: C:\data\a.txt with NewName b.txt gives C:\data\b.txt. An existing file at
            // the new path makes File.Move throw.
            string newPath = Path.Combine(Path.GetDirectoryName(path), newName);
            File.Move(path, newPath);
            return new ExecuteResult();
        }

        public override string ToString()
        {
            return Resources.RenameFileCommand_DisplayName;
        }
    }

    [OrderWeight(5)]
    [ResourcesCategory("OperateFilesCommand_File")]
    [Icon("pack://application:,,,/OperateFilesCommand;component/Resources/getFileInfo.png")]
    public class GetFileInformation : FileOperateCommandBase, IServerCommandParamGenerator
    {
        [FormulaProperty]
        [SearchableProperty]
        [Required]
        [ResourcesDisplayName("DownloadFileCommand_FilePath")]
        public object FilePath { get; set; }

        [ResourcesDisplayName("FileInfomationType_DisplayName")]
        public FileInfomationType FileInfomationType { get; set; }

        [Required]
        [ResourcesDisplayName("DownloadFileCommand_ToParameterName")]
        [SearchableProperty]
        public string ToParameterName { get; set; }

        public override ExecuteResult Execute(IServerCommandExecuteContext dataContext)
        {
            string path = dataContext.EvaluateFormula(this.FilePath)?.ToString();
            object value = null;
            // The first four kinds are taken from the path string, so they work whether or not the
            // file exists. Exist reports missing files as false rather than throwing, and
            // FolderPath resolves the directory to a full path.
            switch (this.FileInfomationType)
            {
                case FileInfomationType.FileName:
                    value = Path.GetFileName(path);
                    break;
                case FileInfomationType.FileExtension:
                    value = Path.GetExtension(path);
                    break;
                case FileInfomationType.FolderPath:
                    value = Path.GetFullPath(Path.GetDirectoryName(path));
                    break;
                case FileInfomationType.Exist:
                    value = new FileInfo(path).Exists;
                    break;
                // The remaining kinds read file metadata and so require the file. The two times
                // are local times, and FileSize is the length in bytes as a long.
                default:
                    CheckFileExist(path);
                    FileInfo info = new FileInfo(path);
                    switch (this.FileInfomationType)
                    {
                        case FileInfomationType.CreateDateTime:
                            value = info.CreationTime;
                            break;
                        case FileInfomationType.LastModifyDateTime:
                            value = info.LastWriteTime;
                            break;
                        case FileInfomationType.FileSize:
                            value = info.Length;
                            break;
                    }
                    break;
            }
            // A kind matched by neither switch leaves value null, and that null is still stored in
            // the parameter.
            dataContext.Parameters[this.ToParameterName] = value;
            return new ExecuteResult();
        }

        public override string ToString()
        {
            return Resources.GetFileInformation_DisplayName;
        }

        /// <summary>
        /// Declares ToParameterName as a normal single-value parameter; the folder and database
        /// commands declare theirs with GenerateListParam.
        /// </summary>
        public IEnumerable<GenerateParam> GetGenerateParams()
        {
            yield return new GenerateNormalParam() { ParamName = ToParameterName };
        }
    }

    /// <summary>
    /// Derives from Command rather than FileOperateCommandBase because it implements the async
    /// server interface. It therefore repeats GetCommandScope and calls CheckFileExist statically.
    /// </summary>
    [OrderWeight(6)]
    [ResourcesCategory("OperateFilesCommand_File")]
    [Icon("pack://application:,,,/OperateFilesCommand;component/Resources/download.png")]
    public class DownloadFileCommand : Command, ICommandExecutableInServerSideAsync
    {
        public override CommandScope GetCommandScope()
        {
            return CommandScope.Server;
        }

        [FormulaProperty]
        [SearchableProperty]
        [Required]
        [ResourcesDisplayName("DownloadFileCommand_FilePath")]
        public object FilePath { get; set; }

        [FormulaProperty]
        [SearchableProperty]
        [ResourcesDisplayName("DownloadFileCommand_DownloadFileName_DisplayName")]
        public object DownloadFileName { get; set; }

        public virtual async Task<ExecuteResult> ExecuteAsync(IServerCommandExecuteContext dataContext)
        {
            string sourcePath = dataContext.EvaluateFormula(this.FilePath)?.ToString();
            FileOperateCommandBase.CheckFileExist(sourcePath);

            string downloadFileName = dataContext.EvaluateFormula(this.DownloadFileName)?.ToString();
            // An empty download name falls back to the source file name, and a name without an
            // extension takes the source's extension. Example: source C:\docs\report.pdf with
            // DownloadFileName "summary" gives "summary.pdf", while "summary.txt" stays as it is.
            if (string.IsNullOrEmpty(downloadFileName))
            {
                downloadFileName = Path.GetFileName(sourcePath);
            }
            else if (string.IsNullOrEmpty(Path.GetExtension(downloadFileName)))
            {
                downloadFileName += Path.GetExtension(sourcePath);
            }
            // A POST request gets no file body. Instead the file is cached under a new GUID for
            // 100 minutes, and an fgc_redirect header points at the DownloadFile/DownloadForPlugin
            // route with that GUID and the URL-encoded name.
            if (dataContext.Context.Request.Method == "POST")
            {
                string guid = Guid.NewGuid().ToString();
                // Copying to a fresh temp file makes the cached entry independent of later changes
                // to the source, or its deletion.
                string fileInTempFolder = Path.GetTempFileName();
                File.Copy(sourcePath, fileInTempFolder, true);
                dataContext.CacheService.Add(guid, fileInTempFolder, TimeSpan.FromMinutes(100));
                dataContext.Context.Response.Headers["fgc_redirect"] = "DownloadFile/DownloadForPlugin?guid=" + guid + "&fileName=" + HttpUtility.UrlEncode(downloadFileName);
                return new ExecuteResult();
            }
            else
            {
                // Other methods stream the file straight into the response as an attachment. The
                // name is percent-encoded once and used for both the plain filename and the UTF-8
                // filename* parameter.
                downloadFileName = GetDownloadFileName(downloadFileName);
                using (var fileStream = File.OpenRead(sourcePath))
                {
                    dataContext.Context.Response.Headers["Content-Disposition"] = "attachment; filename=\"" + downloadFileName + "\";filename*=utf-8''" + downloadFileName;
                    dataContext.Context.Response.ContentType = "application/octet-stream";
                    await fileStream.CopyToAsync(dataContext.Context.Response.Body);
                }
                // AllowWriteResultToResponse is false because the response body already holds the
                // file bytes.
                return new ExecuteResult() { AllowWriteResultToResponse = false };
            }
        }

        /// <summary>
        /// HttpUtility.UrlEncode turns spaces into '+' and writes lowercase escapes, so '+' is
        /// rewritten to %20 first, and only then are the encoded plus and comma restored. Example:
        /// "a b+c,d.txt" becomes "a+b%2bc%2cd.txt", then "a%20b%2bc%2cd.txt", then "a%20b+c,d.txt".
        /// Swapping the first two replacements would turn the literal plus into %20.
        /// </summary>
        protected static string GetDownloadFileName(string fileName)
        {
            fileName = HttpUtility.UrlEncode(fileName, Encoding.UTF8);
            fileName = fileName.Replace("+", "%20");
            fileName = fileName.Replace("%2b", "+");
            fileName = fileName.Replace("%2c", ",");
            return fileName;
        }

        public override string ToString()
        {
            return Resources.DownloadFileCommand_DisplayName;
        }
    }

    [OrderWeight(7)]
    [Icon("pack://application:,,,/OperateFilesCommand;component/Resources/saveToFile.png")]
    public class SaveContentToFileCommand : FileOperateCommandBase
    {
        [FormulaProperty]
        [SearchableProperty]
        [ResourcesDisplayName("SaveContentToFileCommand_Content")]
        public object Content { get; set; }

        [FormulaProperty]
        [SearchableProperty]
        [Required]
        [ResourcesDisplayName("SaveContentToFileCommand_Path")]
        public object SavePath { get; set; }

        public override ExecuteResult Execute(IServerCommandExecuteContext dataContext)
        {
            string path = dataContext.EvaluateFormula(this.SavePath)?.ToString();
            // Resolving to a full path first keeps the directory part from being empty for a bare
            // file name, which Directory.CreateDirectory would reject.
            path = Path.GetFullPath(path);
            string folderPath = Path.GetDirectoryName(path);
            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }
            // The old file is removed before the content formula is evaluated, so a later failure
            // leaves no file at this path.
            if (File.Exists(path))
            {
                File.Delete(path);
            }
            object content = dataContext.EvaluateFormula(this.Content);
            // Null content becomes an empty string, producing an empty file.
            if (content == null)
                content = string.Empty;
            // Stream content is copied byte for byte from the stream's current position.
            if (content is Stream stream)
            {
                using (FileStream fileStream = File.OpenWrite(path))
                {
                    fileStream.SetLength(0);
                    stream.CopyTo(fileStream);
                }
            }
            else
            {
                // Object.ToString returns the type name by default, so equality here means the
                // value has no text form of its own, and it is written as JSON instead. Values
                // with their own ToString, such as numbers, are written as text. File.WriteAllText
                // writes UTF-8 without a byte order mark.
                if (content.ToString() == content.GetType().ToString())
                {
                    File.WriteAllText(path, JsonConvert.SerializeObject(content));
                }
                else
                {
                    File.WriteAllText(path, content.ToString());
                }
            }
            return new ExecuteResult();
        }

        public override string ToString()
        {
            return Resources.SaveContentToFileCommand;
        }
    }

    [OrderWeight(8)]
    [Icon("pack://application:,,,/OperateFilesCommand;component/Resources/deleteFolder.png")]
    public class DeleteFolderCommand : FileOperateCommandBase
    {
        [FormulaProperty]
        [SearchableProperty]
        [Required]
        [ResourcesDisplayName("DownloadFileCommand_FolderPath")]
        public object FolderPath { get; set; }

        public override ExecuteResult Execute(IServerCommandExecuteContext dataContext)
        {
            string path = dataContext.EvaluateFormula(this.FolderPath)?.ToString();
            CheckFolderExist(path);
            // Deletes recursively, removing every file and subfolder; CheckFolderExist has already
            // reported a missing folder.
            Directory.Delete(path, true);
            return new ExecuteResult();
        }

        public override string ToString()
        {
            return Resources.DeleteFolderCommand_DisplayName;
        }
    }

    [Icon("pack://application:,,,/OperateFilesCommand;component/Resources/getFileFromFolder.png")]
    [OrderWeight(9)]
    public class GetFilesFromFolderCommand : FileOperateCommandBase, IServerCommandParamGenerator
    {
        [FormulaProperty]
        [SearchableProperty]
        [Required]
        [ResourcesDisplayName("DownloadFileCommand_FolderPath")]
        public object FolderPath { get; set; }

        [DefaultValue(false)]
        [ResourcesDisplayName("DownloadFileCommand_IncludeSubFolder")]
        public bool IncludeSubFolder { get; set; }

        [Required]
        [ResourcesDisplayName("DownloadFileCommand_ToParameterName")]
        [SearchableProperty]
        public string ToParameterName { get; set; }

        public override ExecuteResult Execute(IServerCommandExecuteContext dataContext)
        {
            string path = dataContext.EvaluateFormula(this.FolderPath)?.ToString();
            CheckFolderExist(path);
            // "*.*" matches every file, and the returned paths start with the given folder path,
            // so a relative folder yields relative paths. IncludeSubFolder switches to a recursive
            // search. An empty folder stores an empty list.
            List<string> files = Directory.GetFiles(path, "*.*", IncludeSubFolder ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly).ToList();
            dataContext.Parameters[this.ToParameterName] = files;
            return new ExecuteResult();
        }

        public IEnumerable<GenerateParam> GetGenerateParams()
        {
            // Declares the output as a list parameter, matching the List<string> stored in
            // Execute.
            yield return new GenerateListParam() { ParamName = ToParameterName };
        }

        public override string ToString()
        {
            return Resources.GetFilesFromFolderCommand_DisplayName;
        }
    }

    [OrderWeight(10)]
    [Icon("pack://application:,,,/OperateFilesCommand;component/Resources/getFileFromDB.png")]
    public class GetFilesFromDatabase: FileOperateCommandBase, IServerCommandParamGenerator
    {
        [FormulaProperty]
        [SearchableProperty]
        [Required]
        [ResourcesDisplayName("GetFilesFromDatabase_FieldValue")]
        public object FieldValue { get; set; }

        [Required]
        [SearchableProperty]
        [ResourcesDisplayName("DownloadFileCommand_ToParameterName")]
        public string ToParameterName { get; set; }

        public override ExecuteResult Execute(IServerCommandExecuteContext dataContext)
        {
            // The file service comes from the context's service provider. It turns the evaluated
            // attachment field value into string entries, which are stored as a list.
            IServerFileService fileService = dataContext.ServiceProvider.GetService(typeof(IServerFileService)) as IServerFileService;
            var fields = dataContext.EvaluateFormula(this.FieldValue)?.ToString();
            List<string> files=fileService.GetFilesFromAttachmentValue(fields).ToList();
            dataContext.Parameters[this.ToParameterName] = files;
            return new ExecuteResult();
        }

        public IEnumerable<GenerateParam> GetGenerateParams()
        {
            yield return new GenerateListParam() { ParamName = ToParameterName };
        }

        public override string ToString()
        {
            return Resources.GetFilesFromDatabase_DisplayName;
        }
    }

    [Icon("pack://application:,,,/OperateFilesCommand;component/Resources/zip.png")]
    [OrderWeight(11)]
    public class ZipFolderCommand : FileOperateCommandBase
    {
        [FormulaProperty]
        [SearchableProperty]
        [Required]
        [ResourcesDisplayName("DownloadFileCommand_FolderPath")]
        public object FolderPath { get; set; }

        [FormulaProperty]
        [SearchableProperty]
        [Required]
        [ResourcesDisplayName("ZipFolderCommand_ZipfilePath")]
        public object ZipfilePath { get; set; }

        public override ExecuteResult Execute(IServerCommandExecuteContext dataContext)
        {
            string sourcePath = dataContext.EvaluateFormula(this.FolderPath)?.ToString();
            string zipfilePath = dataContext.EvaluateFormula(this.ZipfilePath)?.ToString();
            CheckFolderExist(sourcePath);
            // The zip's parent folder is prepared first so the archive can be created there.
            // CreateFromDirectory places the folder's contents at the archive root and throws
            // IOException if the zip file already exists.
            Forguncy.Common.FileUtilities.EnsureExistFolder(Path.GetDirectoryName(zipfilePath));
            ZipFile.CreateFromDirectory(sourcePath, zipfilePath);
            return new ExecuteResult();
        }

        public override string ToString()
        {
            return Resources.ZipFolderCommand_DisplayName;
        }
    }
}
