// Stand-in for the MadGoat SSAA camera component (MadGoat.SSAA): it records the modes it is told.
namespace MadGoat.SSAA
{
    public enum SSAAMode { SSAA_OFF, SSAA_HALF, SSAA_X2, SSAA_X4 }
    public enum PostAntiAliasingMode { Off, FSSAA }

    public class MadGoatSSAA : UnityEngine.MonoBehaviour
    {
        public SSAAMode renderMode = SSAAMode.SSAA_OFF;
        public PostAntiAliasingMode postAntiAliasing = PostAntiAliasingMode.Off;
        public void SetAsSSAA(SSAAMode mode) { renderMode = mode; }
        public void SetPostAAMode(PostAntiAliasingMode mode) { postAntiAliasing = mode; }
    }
}
