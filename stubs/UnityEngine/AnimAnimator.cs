// Stand-in for Unity's Animator: keeps parameters and the current state per layer (no clips; root motion only where the host gives a state one,
// state machine behaviours only where the host puts them on a state).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorCullingMode { AlwaysAnimate = 0, CullUpdateTransforms = 1, CullCompletely = 2 }

    // Without controller assets every named state lasts one second of animator time and then
    // returns to the layer's unnamed default state.
    public class Animator : Behaviour
    {
        const float StateLength = 1f;

        class Layer { public int hash; public string name = ""; public float time; public float weight; }

        readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        readonly Dictionary<int, int> ints = new Dictionary<int, int>();
        readonly Dictionary<int, bool> bools = new Dictionary<int, bool>();
        readonly Dictionary<int, Layer> layers = new Dictionary<int, Layer>();
        float lastSync = -1;
        float speed_ = 1;

        public AnimatorCullingMode cullingMode { get; set; }
        // Root motion: Unity reads it from the clips; here a state moves the body only where the host gave it a motion
        // (StandIn.SetRootMotion): a velocity in the animator's frame, times a float parameter when one is named (a blend
        // tree on it), over the last step of time; a looping state plays until another is entered.
        Dictionary<int, (Vector3 velocity, int scaledBy, bool loop)> motions = new Dictionary<int, (Vector3, int, bool)>();
        internal void SetMotion(string state, Vector3 velocity, string scaledBy, bool loop) => motions[StringToHash(state)] = (velocity, scaledBy == null ? 0 : StringToHash(scaledBy), loop);
        // State machine behaviours: those the controller asset puts on a state (StandIn.AddStateBehaviour); as in Unity each animator
        // runs its own copies, told when the state is entered, at each step it plays and when it is left.
        Dictionary<int, List<StateMachineBehaviour>> behaviours = new Dictionary<int, List<StateMachineBehaviour>>();
        [System.NonSerialized] Dictionary<int, List<StateMachineBehaviour>> ownBehaviours;
        internal void AddBehaviour(string state, StateMachineBehaviour b)
        {
            int hash = StringToHash(state);
            if (!behaviours.ContainsKey(hash)) behaviours[hash] = new List<StateMachineBehaviour>();
            behaviours[hash].Add(b);
        }

        List<StateMachineBehaviour> Behaviours(int hash)
        {
            if (!behaviours.TryGetValue(hash, out var templates)) return new List<StateMachineBehaviour>();
            if (ownBehaviours == null) ownBehaviours = new Dictionary<int, List<StateMachineBehaviour>>();
            if (!ownBehaviours.TryGetValue(hash, out var own)) ownBehaviours[hash] = own = templates.ConvertAll(b => (StateMachineBehaviour)b.ShallowCopy());
            return own;
        }

        public Vector3 deltaPosition
        {
            get
            {
                Sync();
                if (!enabled || !gameObject.activeInHierarchy || !motions.TryGetValue(GetLayer(0).hash, out var m)) return Vector3.zero;
                return transform.rotation * m.velocity * ((m.scaledBy == 0 ? 1f : GetFloat(m.scaledBy)) * Time.deltaTime * speed_);
            }
        }

        public float speed
        {
            get => speed_;
            set { Sync(); speed_ = value; }
        }

        public static int StringToHash(string name)
        {
            unchecked
            {
                uint h = 2166136261;
                foreach (char c in name ?? "") { h ^= c; h *= 16777619; }
                return (int)h;
            }
        }

        public void SetFloat(string name, float value) => floats[StringToHash(name)] = value;
        public void SetFloat(int id, float value) => floats[id] = value;
        public float GetFloat(int id) => floats.TryGetValue(id, out var v) ? v : 0f;
        public void SetBool(int id, bool value) => bools[id] = value;
        public bool GetBool(int id) => bools.TryGetValue(id, out var v) && v;
        public void SetInteger(int id, int value) => ints[id] = value;
        public void SetTrigger(string name) => bools[StringToHash(name)] = true;
        public void SetTrigger(int id) => bools[id] = true;

        public void SetLayerWeight(int layerIndex, float weight) => GetLayer(layerIndex).weight = weight;

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
            => Enter(stateName, layer, normalizedTime);

        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer = -1,
            float normalizedTimeOffset = float.NegativeInfinity, float normalizedTransitionTime = 0f)
            => Enter(stateName, layer, normalizedTimeOffset);

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            Sync();
            var l = GetLayer(layerIndex);
            return new AnimatorStateInfo(l.name);
        }

        // Steps the animator by deltaTime, as Unity does when a script calls Update by hand.
        public void Update(float deltaTime)
        {
            Sync();
            Advance(deltaTime);
        }

        Layer GetLayer(int index)
        {
            if (index < 0) index = 0;
            if (!layers.TryGetValue(index, out var l)) layers[index] = l = new Layer { weight = index == 0 ? 1 : 0 };
            return l;
        }

        void Enter(string stateName, int layer, float normalizedTime)
        {
            Sync();
            var l = GetLayer(layer);
            int hash = StringToHash(stateName);
            bool same = l.hash == hash && l.name.Length > 0;
            if (same && float.IsNegativeInfinity(normalizedTime)) return;
            int index = layer < 0 ? 0 : layer;
            if (l.name.Length > 0) foreach (var b in Behaviours(l.hash)) b.OnStateExit(this, new AnimatorStateInfo(l.name), index);
            l.hash = hash;
            l.name = stateName ?? "";
            l.time = float.IsNegativeInfinity(normalizedTime) ? 0 : normalizedTime * StateLength;
            foreach (var b in Behaviours(hash)) b.OnStateEnter(this, new AnimatorStateInfo(l.name), index);
        }

        // Playback time follows Time.time while the animator is enabled and its object active.
        void Sync()
        {
            float now = Time.time;
            if (lastSync >= 0 && now > lastSync && enabled && gameObject.activeInHierarchy) Advance(now - lastSync);
            lastSync = now;
        }

        void Advance(float dt)
        {
            foreach (var kv in layers)
            {
                Layer l = kv.Value;
                if (l.name.Length == 0) continue;
                l.time += dt * speed_;
                foreach (var b in Behaviours(l.hash)) b.OnStateUpdate(this, new AnimatorStateInfo(l.name), kv.Key);
                if (l.time >= StateLength && motions.TryGetValue(l.hash, out var m) && m.loop) l.time %= StateLength;
                else if (l.time >= StateLength)
                {
                    foreach (var b in Behaviours(l.hash)) b.OnStateExit(this, new AnimatorStateInfo(l.name), kv.Key);
                    l.hash = 0; l.name = ""; l.time = 0;
                }
            }
        }
    }

    public static partial class StandIn
    {
        // what a state's clips would give: its root motion (Animator.deltaPosition), optionally scaled by a float parameter, looping or not
        public static void SetRootMotion(Animator animator, string state, Vector3 velocity, string scaledBy = null, bool loop = false) => animator.SetMotion(state, velocity, scaledBy, loop);
        // a state machine behaviour the controller asset puts on a state
        public static void AddStateBehaviour(Animator animator, string state, StateMachineBehaviour behaviour) => animator.AddBehaviour(state, behaviour);
    }

    public struct AnimatorStateInfo
    {
        readonly string name;

        internal AnimatorStateInfo(string name) { this.name = name; }

        public bool IsName(string name)
        {
            if (string.IsNullOrEmpty(this.name) || name == null) return false;
            return name == this.name || name.EndsWith("." + this.name);
        }
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }
}
