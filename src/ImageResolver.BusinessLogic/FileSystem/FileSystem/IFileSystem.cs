/*
 * Wraps the file work used by the resolver: text and byte reads and writes, reads of tar entries
 * by relative path, decompression of a stream into a file, directory creation, deletion, and 7z
 * compression.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace ImageResolver.BusinessLogic.FileSystem.FileSystem
{
    public interface IFileSystem
    {
        string ReadFile(string filePath);
        Task WriteFileAsync(string filePath, string content);
        void WriteFile(string filePath, byte[] content);
        Task<string> ReadFileAsync(string filePath);
        Task DecompressStream(Stream stream, string filePath);
        /// <summary>
        /// Text and binary variants of the same tar lookup, each taking the archive path and the
        /// entry's path relative to that archive.
        /// </summary>
        string GetFileFromTar(string tarPath, string relativeFilePath);
        Task<IEnumerable<string>> ReadAllLinesAsync(string filePath);
        bool FileExists(string path);
        IEnumerable<string> ReadAndWriteToDirectory(string filePath, string outputPath);
        byte[] GetBinaryFileFromTar(string tarPath, string relativeFilePath);
        byte[] ReadFileBytes(string path);
        bool CreateDirectory(string path);
        bool DeleteFile (string path);
        Task CompressFileTo7ZAsync(string inputFilePath, string outputCompressedFilePath);
    }
}
