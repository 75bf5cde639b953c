/*
 * Maps a scan id to the file name used for a layers tar archive.
 */
namespace ImageResolver.BusinessLogic.BuiltImagesResolver.LayerSettings {
    public interface ILayersSettings { 
        string GetLayersTarFileName(string scanId);
    }
}
