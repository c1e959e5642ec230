using System.Collections.Generic;
using System.Linq;

namespace Traffic
{
    public enum PriorityLevel
    {
        Low,
        Normal,
        High
    }

    public abstract class NodeBase : NodeItem
    {
        /// <summary>
        /// Stores a changed value and tells the bindings under the given name.
        /// </summary>
        protected void SetProperty<T>(ref T field, T value, string name)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return;
            }

            field = value;
            PropertyChange(name);
        }

        public void RemoveChild(NodeItem child) => Children.Remove(child);
    }

    public abstract class SpeedNode : NodeBase
    {
        public abstract double DownloadSpeed { get; }

        public abstract double UploadSpeed { get; }

        /// <summary>
        /// Children first, so that a parent's sums read their new speeds.
        /// </summary>
        public virtual void NotifySpeedChanged()
        {
            foreach (var child in Children.OfType<SpeedNode>())
            {
                child.NotifySpeedChanged();
            }

            PropertyChange(nameof(DownloadSpeed));
            PropertyChange(nameof(UploadSpeed));
        }
    }

    /// <summary>
    /// One process. Its speeds are the bytes counted during the last refresh tick.
    /// </summary>
    public sealed class ManagedProcess : SpeedNode
    {
        private readonly int m_id;

        private long m_downloadBytes;
        private long m_uploadBytes;
        private double m_downloadSpeed;
        private double m_uploadSpeed;

        public ManagedProcess(int id)
        {
            m_id = id;
        }

        public int Id => m_id;

        public override double DownloadSpeed => m_downloadSpeed;

        public override double UploadSpeed => m_uploadSpeed;

        public void AddDownloadSpeed(int bytes) => m_downloadBytes += bytes;

        public void AddUploadSpeed(int bytes) => m_uploadBytes += bytes;

        public override void NotifySpeedChanged()
        {
            m_downloadSpeed = m_downloadBytes;
            m_uploadSpeed = m_uploadBytes;
            m_downloadBytes = 0;
            m_uploadBytes = 0;
            base.NotifySpeedChanged();
        }
    }
}
