// Stand-in for FFImageLoading's ImageService and Configuration: the service keeps the configuration that the app
// starts it with. Images are not decoded here (CachedImage only holds its source), so the memory cache that
// InvalidateMemoryCache empties holds nothing.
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

        public Configuration Config { get; private set; } = new Configuration();

        public void Initialize(Configuration configuration)
        {
            Config = configuration ?? new Configuration();
        }

        public void InvalidateMemoryCache()
        {
        }
    }
}
