/*
 * GetData looks up cached DockerCacheDto entries for the given layers, keyed by string; PutData
 * stores package lists per key together with a distribution string per key.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ImageResolver.Domain;

namespace ImageResolver.BusinessLogic.Cache
{
    public interface IDockerCacheHandler
    {
        Task<IDictionary<string, DockerCacheDto>> GetData(IEnumerable<string> allExistingLayers);
        Task PutData(IDictionary<string, IEnumerable<SystemPackageDto>> packages, IDictionary<string, string> distributions);
    }
}
