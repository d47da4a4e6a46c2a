// Stand-in for the Sentech GenApiDotNET node-map API that 009's GigeCamSentech calls: node maps
// holding the few nodes a simulated camera has (integers, enumerations, commands), looked up by
// name. Only the members 009 calls.
using System;
using System.Collections.Generic;

namespace Sentech.GenApiDotNET
{
    public enum eCallbackType
    {
        PostInsideLock,
        PostOutsideLock,
    }

    public delegate void NodeCallbackHandler(INode node, object[] param);

    public interface INode
    {
        string Name { get; }
        bool IsAvailable { get; }
        void RegisterCallbackMethod(NodeCallbackHandler callback, object[] param, eCallbackType type);
    }

    public interface IInteger : INode
    {
        long Value { get; set; }
        bool IsWritable { get; }
    }

    public interface IFloat : INode
    {
        double Value { get; set; }
        bool IsWritable { get; }
    }

    public interface IEnum : INode
    {
        string StringValue { get; set; }
        long IntValue { get; }
        bool IsWritable { get; }
    }

    public interface ICommand : INode
    {
        void Execute();
    }

    public interface INodeMap
    {
        INode this[string name] { get; }
        T GetNode<T>(string name) where T : INode;
    }

    public class Node : INode
    {
        private readonly List<(NodeCallbackHandler callback, object[] param)> callbacks = new List<(NodeCallbackHandler, object[])>();

        public Node(string name) { Name = name; }

        public string Name { get; }
        public bool IsAvailable => true;
        public bool IsWritable { get; set; } = true;

        /// <summary>
        /// The callback type is ignored and nothing calls the callbacks on its own: they run only
        /// when Fire is called, whereas a GenICam node map calls them when the node changes.
        /// </summary>
        public void RegisterCallbackMethod(NodeCallbackHandler callback, object[] param, eCallbackType type) => callbacks.Add((callback, param));

        /// <summary>Calls the registered callbacks, as the SDK does when the node's event fires.</summary>
        public void Fire()
        {
            foreach (var (callback, param) in callbacks)
                callback(this, param);
        }

        protected void CheckWritable()
        {
            if (!IsWritable) throw new InvalidOperationException(Name + " is not writable");
        }
    }

    public class IntegerNode : Node, IInteger
    {
        private long value;
        private readonly Func<long, string> format;

        public IntegerNode(string name, long value, bool isWritable = true, Func<long, string> format = null) : base(name)
        {
            this.value = value;
            IsWritable = isWritable;
            this.format = format;
        }

        /// <summary>
        /// Only writability is checked; unlike a GenICam integer node, no minimum, maximum or
        /// increment limits the value.
        /// </summary>
        public long Value { get => value; set { CheckWritable(); this.value = value; } }

        public override string ToString() => format?.Invoke(value) ?? value.ToString();
    }

    public class FloatNode : Node, IFloat
    {
        private double value;

        public FloatNode(string name, double value) : base(name) { this.value = value; }

        public double Value { get => value; set { CheckWritable(); this.value = value; } }
    }

    /// <summary>An enumeration node: entries by name, each with its integer value.</summary>
    public class EnumNode : Node, IEnum
    {
        private readonly IReadOnlyDictionary<string, long> entries;
        private string current;

        public EnumNode(string name, IReadOnlyDictionary<string, long> entries, string current, bool isWritable = true) : base(name)
        {
            this.entries = entries;
            this.current = current;
            IsWritable = isWritable;
        }

        public string StringValue
        {
            get => current;
            set
            {
                CheckWritable();
                if (!entries.ContainsKey(value)) throw new ArgumentException(value + " is not an entry of " + Name);
                current = value;
            }
        }

        public long IntValue => entries[current];
    }

    public class CommandNode : Node, ICommand
    {
        private readonly Action action;

        public CommandNode(string name, Action action) : base(name) { this.action = action; }

        public void Execute() => action();
    }

    public class NodeMap : INodeMap
    {
        private readonly Dictionary<string, INode> nodes = new Dictionary<string, INode>();

        public NodeMap(params INode[] nodes)
        {
            foreach (var node in nodes) this.nodes.Add(node.Name, node);
        }

        public INode this[string name] => nodes.TryGetValue(name, out var node) ? node : throw new KeyNotFoundException("No node " + name);

        public T GetNode<T>(string name) where T : INode => (T)this[name];
    }
}
