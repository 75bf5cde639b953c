/*
 * Extends IBuiltImagesResolver with syft-based variants: packages for one ImageDto, a
 * ContainerResolution for several ImagePath values or for one, and an installation check against a
 * directory.
 */
using ImageResolver.BusinessLogic.PackageExtractor;
using ImageResolver.Domain;
using ImageResolver.Domain.QueueMessages.Consumer;
using System.Collections.Generic;
using System.Threading.Tasks;
using ImageResolver.BusinessLogic.BuiltImagesResolver;

namespace ImageResolver.BusinessLogic.Syft
{
    public interface ISyftImageResolver : IBuiltImagesResolver
    {
        Task<ImagePackagesDto> GetPackagesFromImage(ImageDto image, string cacheDir);
        Task<ContainerResolution> GetContainerResolutionFromBuiltImages(ICollection<ImagePath> images, string cacheDir, string scanId, string tenantId = "", string outputFilePath = "");
        /// <summary>
        /// The single-image form omits tenantId and outputFilePath, which the collection form
        /// defaults to empty strings.
        /// </summary>
        Task<ContainerResolution> GetSingleContainerResolutionFromBuiltImages(ImagePath image, string cacheDir, string scanId);
        bool IsSyftInstalled(string baseDirectory);
    }
}
