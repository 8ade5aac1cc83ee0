// Stand-in for FFImageLoading's ImageService and Configuration: images are not decoded here (CachedImage only
// holds its source), so the configuration that the app starts the service with has nothing to set, and the
// memory cache that InvalidateMemoryCache empties holds nothing.
namespace FFImageLoading.Config
{
    public class Configuration
    {
        public bool VerboseLogging { get; set; }

        public bool VerbosePerformanceLogging { get; set; }

        public bool VerboseMemoryCacheLogging { get; set; }

        public bool VerboseLoadingCancelledLogging { get; set; }
    }
}

namespace FFImageLoading
{
    using FFImageLoading.Config;

    public class ImageService
    {
        public static ImageService Instance { get; } = new ImageService();

        public void Initialize(Configuration configuration)
        {
        }

        public void InvalidateMemoryCache()
        {
        }
    }
}
