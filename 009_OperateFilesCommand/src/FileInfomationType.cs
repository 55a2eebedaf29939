/*
 * Seven choices: name, extension, folder, existence, creation and modification times, and size.
 */
namespace OperateFilesCommand
{
    /// <summary>
    /// 获取文件信息命令可以获取的信息类型
    /// </summary>
    public enum FileInfomationType
    {
        FileName,
        FileExtension,
        FolderPath,
        Exist,
        CreateDateTime,
        LastModifyDateTime,
        FileSize
    }
}
