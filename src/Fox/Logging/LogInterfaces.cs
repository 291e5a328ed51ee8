using System;
using System.Collections.Generic;

namespace Fox
{
    public interface ILogContainer
    {
        bool ContainsLogs { get; }

        string Tag { get; }

        DateTime TimeStamp { get; }

        string AppName { get; }

        string CompactLogs { get; }

        string Environment { get; }
    }

    /// <summary>
    /// A component with loggers whose lines can be sent.
    /// </summary>
    public interface ILogable
    {
        IEnumerable<ILogContainer> FetchLogContainers(bool autoConfiguredOnly);
    }

    /// <summary>
    /// Sends log containers somewhere.
    /// </summary>
    public interface ILogPublisher
    {
        void PublishLogContainer(ILogContainer container);
    }
}
