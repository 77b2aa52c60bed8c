// Stand-in for the script host's base class of a script: the host raises Tick every frame and
// Aborted when the script is unloaded.
using System;

namespace RDR2
{
    public abstract class Script
    {
        public event EventHandler Tick;
        public event EventHandler Aborted;

        internal void RaiseTick()
        {
            Tick?.Invoke(this, EventArgs.Empty);
        }

        internal void RaiseAborted()
        {
            Aborted?.Invoke(this, EventArgs.Empty);
        }
    }
}
