/*
 * Two contracts over a layer path: one yields the distribution as a string, the other as a
 * DistributionDto.
 */
namespace ImageResolver.BusinessLogic.DistributionExtractor
{
    
    public interface IDistributionExtractor
    {
        string GetDistribution(string layerPath);
    }

    public interface IDistributionFileParser
    {
        DistributionDto ParseDistribution(string layerPath);
    }
}
