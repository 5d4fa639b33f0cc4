// Stand-in for ZenriVel.CommonControls' video frame grabbers: the registry of grabber types by file
// extension. Decoding video frames is the renderer's work and is not rebuilt.
namespace ZenriVel.CommonControls
{
    public class FrameGrabber
    {
        public static FrameGrabber Instance { get; } = new();

        private readonly Dictionary<string, Type> _grabbers = new(StringComparer.OrdinalIgnoreCase);

        /// <summary>registers the grabber type for a file extension, eg: ".wmv"</summary>
        public void Register(string extension, Type grabberType)
        {
            _grabbers[extension] = grabberType;
        }

        /// <summary>whether a grabber is registered for the extension, that is, whether it is a video</summary>
        public bool IsRegistered(string extension) => _grabbers.ContainsKey(extension);
    }
}

namespace ZenriVel.CommonControls.Video.AVI
{
    /// <summary>the grabber type registered for .avi files</summary>
    public class AviFrameGrabber;
}

namespace ZenriVel.CommonControls.Video.WMV
{
    /// <summary>the grabber type registered for .wmv files</summary>
    public class WmvFrameGrabber;
}
