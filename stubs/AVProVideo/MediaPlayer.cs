// Stand-in for AVPro Video's media player (RenderHeads.Media.AVProVideo): it records what it is
// told to open, play and at what volume; no video is decoded.
namespace RenderHeads.Media.AVProVideo
{
    public interface IMediaControl
    {
        void SetVolume(float volume);
        float GetVolume();
    }

    public class MediaPlayer : UnityEngine.MonoBehaviour
    {
        public enum FileLocation { AbsolutePathOrURL, RelativeToProjectFolder, RelativeToStreamingAssetsFolder, RelativeToDataFolder, RelativeToPersistentDataFolder }

        class Control_ : IMediaControl
        {
            public float volume = 1f;
            public void SetVolume(float v) { volume = v; }
            public float GetVolume() => volume;
        }

        public FileLocation m_VideoLocation = FileLocation.RelativeToStreamingAssetsFolder;
        public string m_VideoPath;
        public bool m_AutoStart = true;
        readonly Control_ control = new Control_();
        public IMediaControl Control => control;
        // What the player has open and whether it plays, for the host to read.
        public string OpenedPath { get; private set; }
        public bool IsPlaying { get; private set; }

        public bool OpenVideoFromFile(FileLocation location, string path, bool autoPlay = true)
        {
            OpenedPath = path;
            IsPlaying = autoPlay;
            return !string.IsNullOrEmpty(path);
        }
        public void Stop() { IsPlaying = false; }
        public void CloseVideo() { IsPlaying = false; OpenedPath = null; }
    }
}
