using System.Collections.Generic;
using System.Threading;

namespace CommsLibNetX
{
    /// <summary>
    /// One serial or Ethernet link that the device models drive: its settings and the synchronous
    /// exchange of a list of messages. Comms implements it.
    /// </summary>
    public interface IBaseComms
    {
        bool PersistentComms { get; set; }
        int Timeout { get; set; }
        int Retries { get; set; }
        int LineSilence { get; set; }
        Comms.ConnectionType Connection { get; set; }
        Comms.TimeoutPolicy HandleTimeouts { get; set; }
        AsyncObservableCollection<string> CommsBuffer { get; }
        void SynchronousTXRX(IEnumerable<ISynchronousComms> messageList, CancellationToken? ct = null);
    }
}
