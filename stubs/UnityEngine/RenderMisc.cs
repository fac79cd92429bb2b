// Stand-in for Unity's Light, ReflectionProbe, RenderSettings, LODGroup and ParticleSystem: plain state holders.
namespace UnityEngine
{
    public class Light : Behaviour
    {
        public float intensity { get; set; } = 1f;
    }

    public class ReflectionProbe : Behaviour
    {
        static int lastRenderId;

        public float intensity { get; set; } = 1f;

        // Returns the id of the render request, new for every call.
        public int RenderProbe() => System.Threading.Interlocked.Increment(ref lastRenderId);
    }

    public static class RenderSettings
    {
        public static Color fogColor { get; set; } = new Color(0.5f, 0.5f, 0.5f, 1f);
        public static float fogDensity { get; set; } = 0.01f;
    }

    public struct LOD
    {
        public float screenRelativeTransitionHeight;
        public Renderer[] renderers;

        public LOD(float screenRelativeTransitionHeight, Renderer[] renderers)
        {
            this.screenRelativeTransitionHeight = screenRelativeTransitionHeight;
            this.renderers = renderers;
        }
    }

    public class LODGroup : Component
    {
        LOD[] lods = new LOD[0];

        public bool enabled { get; set; } = true;
        public LOD[] GetLODs() => (LOD[])lods.Clone();
        public void SetLODs(LOD[] lods) => this.lods = (LOD[])lods.Clone();
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }

        // Plays this system and the ones below it, as Unity does by default.
        public void Play()
        {
            isPlaying = true;
            foreach (var ps in GetComponentsInChildren<ParticleSystem>()) ps.isPlaying = true;
        }
    }
}
