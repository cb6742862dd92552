using System;

namespace Zaltenor.Toys
{
    /// <summary>A piece of work the user starts; Run does it at once on the calling thread.</summary>
    public abstract class Action
    {
        protected Action(string name) : this(name, string.Empty) { }

        protected Action(string name, string description)
        {
            Name = name;
            Description = description;
        }

        public string Name { get; private set; }
        public string Description { get; private set; }

        protected abstract void DoWork();

        /// <summary>An error that DoWork lets through is traced, not shown.</summary>
        public void Run()
        {
            try
            {
                DoWork();
            }
            catch (Exception ex)
            {
                Tracer.TraceException(ex, true, ErrorLevel.Alert);
            }
        }
    }
}
