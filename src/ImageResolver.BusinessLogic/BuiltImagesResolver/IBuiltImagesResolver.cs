/*
 * Resolves packages from images that are already built, given their names, a cache directory, and
 * scan and tenant ids; outputFilePath defaults to empty.
 */
using ImageResolver.Domain;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ImageResolver.BusinessLogic.BuiltImagesResolver
{
    public interface IBuiltImagesResolver
    {
        Task<ContainerResolutionResult> GetPackagesFromBuiltImages(ICollection<string> images, string cacheDir, string scanId, string tenantId, string outputFilePath = "");
    }
}
