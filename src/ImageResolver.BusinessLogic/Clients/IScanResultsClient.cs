/*
 * Sends a container resolution asynchronously for the scan identified by a Guid.
 */
using System;
using System.Threading.Tasks;
using ImageResolver.Domain;

namespace ImageResolver.BusinessLogic.Clients
{
    public interface IScanResultsClient
    {
        Task SendResolutionResult(Guid scanId, ContainerResolution resolutionResult);
    }
}
