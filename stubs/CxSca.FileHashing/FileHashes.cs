// Stand-in for the maker's CxSca.FileHashing library (not served): SHA-1 of a stream, the SHA-1 of a script without its
// comments and white space, and the Autofac registration of the calculator.
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Autofac;
using CxSca.FileHashing.FileHashesCalculator.FileCleaners;

namespace CxSca.FileHashing.Extensions
{
    public static class StreamExtensions
    {
        public static string CalculateSha1(this Stream stream) => Convert.ToHexStringLower(SHA1.HashData(stream));
    }
}

namespace CxSca.FileHashing.FileHashesCalculator.FileCleaners
{
    public enum FileType
    {
        JavaScript
    }
}

namespace CxSca.FileHashing.FileHashesCalculator
{
    public interface IFileHashesCalculator
    {
        string CalculateCommentlessAndSpacelessFileHash(byte[] content, FileType fileType);
    }

    public sealed class FileHashesCalculator : IFileHashesCalculator
    {
        // String literals are kept whole; line and block comments outside them are dropped.
        private static readonly Regex StringsAndComments = new(
            @"(?<string>""(?:\\.|[^""\\])*""|'(?:\\.|[^'\\])*'|`(?:\\.|[^`\\])*`)|//[^\n]*|/\*.*?\*/",
            RegexOptions.Compiled | RegexOptions.Singleline);

        private static readonly Regex WhiteSpace = new(@"\s+", RegexOptions.Compiled);

        public string CalculateCommentlessAndSpacelessFileHash(byte[] content, FileType fileType)
        {
            var text = StringsAndComments.Replace(Encoding.UTF8.GetString(content), match => match.Groups["string"].Value);
            return Convert.ToHexStringLower(SHA1.HashData(Encoding.UTF8.GetBytes(WhiteSpace.Replace(text, string.Empty))));
        }
    }

    public static class ContainerBuilderExtensions
    {
        public static void RegisterFileHashesCalculator(this ContainerBuilder builder) =>
            builder.RegisterType<FileHashesCalculator>().As<IFileHashesCalculator>().SingleInstance();
    }
}
