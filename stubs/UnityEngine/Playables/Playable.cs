// Stand-in for UnityEngine.Playables' graph types (a graph of behaviours the host plays and evaluates by hand).
using System.Collections.Generic;

namespace UnityEngine.Playables
{
    /// <summary>A node of the graph: its behaviour (if any), its inputs and its local time.</summary>
    internal sealed class PlayableNode
    {
        public PlayableGraph Graph;
        public PlayableBehaviour Behaviour;
        public PlayableNode[] Inputs;
        public bool HasOutput;
        public double Time;
    }

    public struct FrameData
    {
    }

    public struct Playable
    {
        internal readonly PlayableNode Node;

        internal Playable(PlayableNode node)
        {
            Node = node;
        }

        public int GetInputCount()
        {
            return Node.Inputs.Length;
        }

        public Playable GetInput(int inputPort)
        {
            return new Playable(Node.Inputs[inputPort]);
        }

        public PlayableGraph GetGraph()
        {
            return Node.Graph;
        }

        public double GetTime()
        {
            return Node.Time;
        }
    }

    public struct PlayableGraph
    {
        private List<PlayableNode> _nodes;

        public static PlayableGraph Create()
        {
            return new PlayableGraph { _nodes = new List<PlayableNode>() };
        }

        internal PlayableNode Add(PlayableBehaviour behaviour, int inputCount)
        {
            PlayableNode node = new PlayableNode { Graph = this, Behaviour = behaviour, Inputs = new PlayableNode[inputCount] };
            _nodes.Add(node);
            return node;
        }

        public bool Connect(Playable source, int sourceOutputPort, Playable destination, int destinationInputPort)
        {
            // sourceOutputPort is ignored and the call always returns true, unlike Unity, whose
            // Connect returns false when the connection can't be made.
            destination.Node.Inputs[destinationInputPort] = source.Node;
            source.Node.HasOutput = true;
            return true;
        }

        /// <summary>The index-th playable that feeds no other.</summary>
        public Playable GetRootPlayable(int index)
        {
            return new Playable(_nodes.FindAll(node => !node.HasOutput)[index]);
        }

        /// <summary>None: no director binds names in the stand-in.</summary>
        public IExposedPropertyTable GetResolver()
        {
            return null;
        }

        /// <summary>Calls OnGraphStart on every behaviour.</summary>
        public void Play()
        {
            foreach (PlayableNode node in _nodes)
            {
                node.Behaviour.OnGraphStart(new Playable(node));
            }
        }

        /// <summary>Advances every playable's time by deltaTime, then calls ProcessFrame on every behaviour.</summary>
        public void Evaluate(float deltaTime = 0f)
        {
            foreach (PlayableNode node in _nodes)
            {
                node.Time += deltaTime;
            }
            foreach (PlayableNode node in _nodes)
            {
                // Only ProcessFrame runs, with playerData always null, whereas Unity calls
                // PrepareFrame first and passes the output's user data.
                node.Behaviour.ProcessFrame(new Playable(node), new FrameData(), null);
            }
        }
    }

    public abstract class PlayableBehaviour
    {
        public virtual void OnGraphStart(Playable playable)
        {
        }

        public virtual void ProcessFrame(Playable playable, FrameData info, object playerData)
        {
        }

        internal PlayableBehaviour Copy()
        {
            return (PlayableBehaviour)MemberwiseClone();
        }
    }

    public struct ScriptPlayable<T> where T : PlayableBehaviour, new()
    {
        private readonly PlayableNode _node;

        private ScriptPlayable(PlayableNode node)
        {
            _node = node;
        }

        public static ScriptPlayable<T> Create(PlayableGraph graph, int inputCount)
        {
            return new ScriptPlayable<T>(graph.Add(new T(), inputCount));
        }

        /// <summary>The behaviour is a copy of the template.</summary>
        public static ScriptPlayable<T> Create(PlayableGraph graph, T template)
        {
            return new ScriptPlayable<T>(graph.Add(template.Copy(), 0));
        }

        public T GetBehaviour()
        {
            return (T)_node.Behaviour;
        }

        public static implicit operator Playable(ScriptPlayable<T> playable)
        {
            return new Playable(playable._node);
        }

        public static explicit operator ScriptPlayable<T>(Playable playable)
        {
            return new ScriptPlayable<T>(playable.Node);
        }
    }

    public abstract class PlayableAsset : Object
    {
        public abstract Playable CreatePlayable(PlayableGraph graph, GameObject owner);
    }
}
