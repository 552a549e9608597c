// Stand-in for the engine's timeline types (UnityEngine.Playables), not the engine itself. The host's
// part: SetTime and SetDuration place a playable in its clip, and PlayableGraph.Evaluate sends
// PrepareFrame to each behaviour, as the engine does every frame.
using System.Collections.Generic;

namespace UnityEngine.Playables
{
    public struct FrameData { }

    public class PlayableBehaviour
    {
        public virtual void PrepareFrame(Playable playable, FrameData info) { }
    }

    public class Playable
    {
        double time, duration;
        internal PlayableBehaviour behaviour;

        public double GetTime() => time;
        public double GetDuration() => duration;
        public void SetTime(double value) => time = value;
        public void SetDuration(double value) => duration = value;
    }

    public struct ScriptPlayable<T> where T : PlayableBehaviour, new()
    {
        Playable playable;

        public static ScriptPlayable<T> Create(PlayableGraph graph)
        {
            var playable = new Playable { behaviour = new T() };
            graph.playables.Add(playable);
            return new ScriptPlayable<T> { playable = playable };
        }

        public T GetBehaviour() => (T)playable.behaviour;

        public static implicit operator Playable(ScriptPlayable<T> p) => p.playable;
    }

    public class PlayableGraph
    {
        internal readonly List<Playable> playables = new List<Playable>();

        public static PlayableGraph Create() => new PlayableGraph();

        /// <summary>The table of scene bindings is not rebuilt; every reference falls back to its default.</summary>
        public object GetResolver() => null;

        public void Evaluate()
        {
            foreach (var playable in playables)
                playable.behaviour.PrepareFrame(playable, new FrameData());
        }
    }

    public abstract class PlayableAsset
    {
        public abstract Playable CreatePlayable(PlayableGraph graph, GameObject owner);
    }

    public struct ExposedReference<T> where T : Object
    {
        public T defaultValue;

        public T Resolve(object resolver) => defaultValue;
    }
}
