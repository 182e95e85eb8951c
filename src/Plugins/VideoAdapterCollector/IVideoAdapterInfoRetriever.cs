/*
 * Contract that VideoAdapterInfoRetriever fulfils, returning a list of video adapter records.
 */
namespace Torritix.TechHub.Plugins;
public interface IVideoAdapterInfoRetriever
{
    List<VideoAdapterInfoEx> GetAllVideoAdapterInfo();
}
