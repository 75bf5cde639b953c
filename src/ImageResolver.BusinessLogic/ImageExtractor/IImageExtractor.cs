/*
 * IImageExtractorStep turns container and settings files under a base directory into a list of
 * ResolvedDockerImage; IImageExtractor resolves either one docker file with argument sets or one
 * built image name.
 */
using System.Collections.Generic;
using ImageResolver.Domain;

namespace ImageResolver.BusinessLogic.ImageExtractor
{
    public interface IImageExtractorStep
    {
        IList<ResolvedDockerImage> ExtractImages(
            string baseDirectory,
            IEnumerable<string> containerFiles,
            IEnumerable<string> settingsFiles
        );
    }
    
    public interface IImageExtractor
    {
        /// <summary>
        /// setOfArguments has the same nested shape that the build argument collectors return.
        /// </summary>
        ResolvedDockerImage ResolveDockerFile(
            string projectDirectory, 
            string dockerFile,
            IDictionary<string, IDictionary<string, string>> setOfArguments
        );

        ResolvedDockerImage GetResolvedDockerFromBuiltImage(string builtImage);
    }
}
