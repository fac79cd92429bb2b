// Stand-in for Unity's Material and Shader: named properties kept in dictionaries, no GPU.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

        // Ids are handed out in order of first use, so one name always gives the same id.
        public static int PropertyToID(string name)
        {
            lock (ids)
            {
                if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1;
                return id;
            }
        }
    }

    public class Material : Object
    {
        static readonly int mainTexId = Shader.PropertyToID("_MainTex");

        readonly Dictionary<int, Color> colors = new Dictionary<int, Color>();
        readonly Dictionary<int, Texture> textures = new Dictionary<int, Texture>();

        internal Renderer owner;

        public Shader shader { get; set; }

        Material() { }
        public Material(Shader shader) { this.shader = shader; }

        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            foreach (var kv in source.colors) colors[kv.Key] = kv.Value;
            foreach (var kv in source.textures) textures[kv.Key] = kv.Value;
        }

        /// <summary>
        /// Always uses _MainTex. Unity follows the shader's [MainTexture] property, which can have
        /// another name.
        /// </summary>
        public Texture mainTexture
        {
            get => textures.TryGetValue(mainTexId, out var t) ? t : null;
            set => textures[mainTexId] = value;
        }

        public void SetColor(string name, Color value) => colors[Shader.PropertyToID(name)] = value;
        public void SetColor(int nameID, Color value) => colors[nameID] = value;
        public Color GetColor(string name) => colors.TryGetValue(Shader.PropertyToID(name), out var c) ? c : new Color(0, 0, 0, 0);
        public void SetTexture(string name, Texture value) => textures[Shader.PropertyToID(name)] = value;
        public Texture GetTexture(string name) => textures.TryGetValue(Shader.PropertyToID(name), out var t) ? t : null;
    }
}
