/*
 * Exercises the host's file commands end to end. Each test starts a fresh TestHost, prepares files
 * under its temporary Folder with System.IO, posts a form to ServerCommand/<name>, and then checks
 * both the JSON answer and the disk. Answers are read as a JObject with ErrCode, Message and a
 * Parameters object that holds outputs by name. Every test owns its host and folder, so tests
 * share no files and can run in any order. The download tests use the raw Client so that headers,
 * streamed bodies and the fgc_redirect header stay visible.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Plugins.Tests
{
    public class OperateFilesCommandTests
    {
        [Fact]
        public async Task DeleteFile()
        {
            // await using disposes the host when the test ends, which deletes its temp folder, so
            // files written here never outlive the test.
            await using var host = await TestHost.StartAsync();
            File.WriteAllText(host.PathOf("a.txt"), "a");

            // ErrCode 0 marks success, and files are always addressed by absolute paths inside the
            // host's folder.
            var result = await host.PostAsync("DeleteFile", ("FilePath", host.PathOf("a.txt")));

            Assert.Equal(0, (int)result["ErrCode"]);
            Assert.False(File.Exists(host.PathOf("a.txt")));
        }

        [Fact]
        public async Task CopyFileGivesAStoredUploadItsOriginalNameAndCreatesTheFolder()
        {
            await using var host = await TestHost.StartAsync();
            var stored = host.PathOf(Guid.NewGuid() + "_report.txt");
            File.WriteAllText(stored, "report");

            // The "out" folder does not exist yet, so the command has to create it before copying.
            await host.PostAsync("CopyFile", ("FilePath", stored), ("TargetFolderPath", host.PathOf("out")));

            Assert.Equal("report", File.ReadAllText(host.PathOf("out/report.txt")));
            // Copying leaves the source in place, unlike MoveFile below.
            Assert.True(File.Exists(stored));
        }

        [Fact]
        public async Task MoveFile()
        {
            await using var host = await TestHost.StartAsync();
            File.WriteAllText(host.PathOf("a.txt"), "a");

            await host.PostAsync("MoveFile", ("FilePath", host.PathOf("a.txt")), ("TargetFolderPath", host.PathOf("out")));

            Assert.False(File.Exists(host.PathOf("a.txt")));
            Assert.Equal("a", File.ReadAllText(host.PathOf("out/a.txt")));
        }

        [Fact]
        public async Task RenameFile()
        {
            await using var host = await TestHost.StartAsync();
            File.WriteAllText(host.PathOf("a.txt"), "a");

            await host.PostAsync("RenameFile", ("FilePath", host.PathOf("a.txt")), ("NewName", "b.txt"));

            Assert.Equal("a", File.ReadAllText(host.PathOf("b.txt")));
            Assert.False(File.Exists(host.PathOf("a.txt")));
        }

        [Fact]
        public async Task GetFileInformationOfEachKind()
        {
            await using var host = await TestHost.StartAsync();
            var path = host.PathOf("data.csv");
            File.WriteAllText(path, "12345");
            var info = new FileInfo(path);

            // The command name is "GetFile" + kind and the output is read from Parameters under
            // that same kind; for example, "FileSize" posts GetFileFileSize and reads
            // Parameters.FileSize.
            async Task<JToken> Get(string kind) => (await host.PostAsync("GetFile" + kind, ("FilePath", path)))["Parameters"][kind];

            Assert.Equal("data.csv", (string)await Get("FileName"));
            Assert.Equal(".csv", (string)await Get("FileExtension"));
            // FolderPath is compared with Folder itself, so the answer must carry no trailing
            // separator.
            Assert.Equal(host.Folder, (string)await Get("FolderPath"));
            Assert.True((bool)await Get("Exist"));
            // Times are compared with a FileInfo taken before any request, so the commands must
            // report the file system's local times unchanged.
            Assert.Equal(info.CreationTime, (DateTime)await Get("CreateDateTime"));
            Assert.Equal(info.LastWriteTime, (DateTime)await Get("LastModifyDateTime"));
            // "12345" written as text is five bytes, so FileSize is 5.
            Assert.Equal(5, (long)await Get("FileSize"));
        }

        [Fact]
        public async Task GetFileInformationTellsAMissingFileDoesNotExist()
        {
            await using var host = await TestHost.StartAsync();

            var result = await host.PostAsync("GetFileExist", ("FilePath", host.PathOf("none.txt")));

            // A missing file is not an error for GetFileExist; the answer just carries false.
            Assert.False((bool)result["Parameters"]["Exist"]);
        }

        [Fact]
        public async Task DownloadFileByGetStreamsIt()
        {
            await using var host = await TestHost.StartAsync();
            File.WriteAllText(host.PathOf("a.txt"), "content");

            // DownloadFileName "my file" has no extension, and the expected header shows the
            // source's ".txt" appended and the space encoded as %20.
            var response = await host.Client.GetAsync("ServerCommand/DownloadFile?FilePath=" + Uri.EscapeDataString(host.PathOf("a.txt")) + "&DownloadFileName=my file");

            Assert.Equal("content", await response.Content.ReadAsStringAsync());
            // Single() also requires exactly one Content-Disposition header.
            Assert.Contains("filename=\"my%20file.txt\"", response.Content.Headers.GetValues("Content-Disposition").Single());
        }

        [Fact]
        public async Task DownloadFileByPostRedirectsToTheDownloadRoute()
        {
            await using var host = await TestHost.StartAsync();
            File.WriteAllText(host.PathOf("a.txt"), "content");

            // PostFormAsync is used instead of PostAsync because the result is a redirect header,
            // not a JSON body.
            var response = await host.PostFormAsync("DownloadFile", ("FilePath", host.PathOf("a.txt")));
            var redirect = response.Headers.GetValues("fgc_redirect").Single();

            Assert.StartsWith("DownloadFile/DownloadForPlugin?guid=", redirect);
            // When no DownloadFileName is posted, fileName falls back to the source file's name.
            Assert.EndsWith("&fileName=a.txt", redirect);
            Assert.Equal("content", await host.Client.GetStringAsync(redirect));
        }

        [Fact]
        public async Task SaveContentToFileWritesTextObjectsAndStreams()
        {
            await using var host = await TestHost.StartAsync();

            // The "new" folder does not exist yet, and plain form content is written as text.
            await host.PostAsync("SaveContentToFile", ("SavePath", host.PathOf("new/text.txt")), ("Content", "hello"));
            await host.Client.PostAsync("ServerCommand/SaveContentToFile", new StringContent(
                new JObject { ["SavePath"] = host.PathOf("object.json"), ["Content"] = new JObject { ["a"] = 1 } }.ToString(),
                System.Text.Encoding.UTF8, "application/json"));
            // The Content part has a file name, so it arrives as an uploaded stream and its bytes
            // must be written unchanged.
            var upload = new MultipartFormDataContent
            {
                { new StringContent(host.PathOf("stream.bin")), "SavePath" },
                { new ByteArrayContent(new byte[] { 1, 2, 3 }), "Content", "c.bin" }
            };
            await host.Client.PostAsync("ServerCommand/SaveContentToFile", upload);

            Assert.Equal("hello", File.ReadAllText(host.PathOf("new/text.txt")));
            Assert.Equal("{\"a\":1}", File.ReadAllText(host.PathOf("object.json")));
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(host.PathOf("stream.bin")));
        }

        [Fact]
        public async Task DeleteFolder()
        {
            await using var host = await TestHost.StartAsync();
            Directory.CreateDirectory(host.PathOf("dir/sub"));
            File.WriteAllText(host.PathOf("dir/sub/a.txt"), "a");

            // The folder holds a subfolder with a file, so the delete has to remove nested content
            // too.
            await host.PostAsync("DeleteFolder", ("FolderPath", host.PathOf("dir")));

            Assert.False(Directory.Exists(host.PathOf("dir")));
        }

        [Fact]
        public async Task GetFilesFromFolderWithAndWithoutSubFolders()
        {
            await using var host = await TestHost.StartAsync();
            Directory.CreateDirectory(host.PathOf("dir/sub"));
            File.WriteAllText(host.PathOf("dir/a.txt"), "a");
            File.WriteAllText(host.PathOf("dir/sub/b.txt"), "b");

            var top = await host.PostAsync("GetFilesFromFolder", ("FolderPath", host.PathOf("dir")));
            var all = await host.PostAsync("GetFilesFromFolderWithSubFolders", ("FolderPath", host.PathOf("dir")));

            // Without subfolders only dir/a.txt is listed, and sub/b.txt is left out.
            Assert.Equal(new[] { host.PathOf("dir/a.txt") }, top["Parameters"]["Files"].ToObject<string[]>());
            // The recursive list is sorted before comparing, so the order in which the command
            // returns files does not matter.
            Assert.Equal(new[] { host.PathOf("dir/a.txt"), host.PathOf("dir/sub/b.txt") }, all["Parameters"]["Files"].ToObject<string[]>().OrderBy(f => f));
        }

        [Fact]
        public async Task GetFilesFromDatabaseMapsAnAttachmentValueToUploadedFiles()
        {
            await using var host = await TestHost.StartAsync();

            // The attachment value lists names separated by '|', and each maps to a full path in
            // the upload folder, which the host was started with as --UploadFolder=Folder.
            var result = await host.PostAsync("GetFilesFromDatabase", ("FieldValue", "a.txt|b.txt"));

            Assert.Equal(new[] { host.PathOf("a.txt"), host.PathOf("b.txt") }, result["Parameters"]["Files"].ToObject<string[]>());
        }

        [Fact]
        public async Task ZipFolder()
        {
            await using var host = await TestHost.StartAsync();
            Directory.CreateDirectory(host.PathOf("dir"));
            File.WriteAllText(host.PathOf("dir/a.txt"), "a");

            // The "zips" folder does not exist yet, and entries are named relative to the zipped
            // folder, so the entry is "a.txt" and not "dir/a.txt".
            await host.PostAsync("ZipFolder", ("FolderPath", host.PathOf("dir")), ("ZipfilePath", host.PathOf("zips/dir.zip")));

            using var zip = ZipFile.OpenRead(host.PathOf("zips/dir.zip"));
            Assert.Equal(new[] { "a.txt" }, zip.Entries.Select(e => e.FullName));
        }

        /// <summary>
        /// Each row pairs a command with the parameter that names its path and the expected message
        /// prefix, which is compared exactly as written.
        /// </summary>
        [Theory]
        [InlineData("DeleteFile", "FilePath", "找不到文件")]
        [InlineData("DeleteFolder", "FolderPath", "找不到文件夹")]
        public async Task AMissingFileOrFolderGivesTheCantFindMessageWithTheFullPath(string command, string parameter, string message)
        {
            await using var host = await TestHost.StartAsync();

            var result = await host.PostAsync(command, (parameter, host.PathOf("none")));

            // A missing path gives ErrCode 500 and a Message made of the prefix, a full-width
            // colon "：" and the full posted path.
            Assert.Equal(500, (int)result["ErrCode"]);
            Assert.Equal(message + "：" + host.PathOf("none"), (string)result["Message"]);
        }
    }
}
