/*
 * Message that carries a BaseExporter, which only its constructor sets.
 */
using Velvotro.Exporters;

namespace Velvotro.Messages
{
    public class ExporterChangedMessage
    {
        public BaseExporter Exporter { get; private set; }

        public ExporterChangedMessage(BaseExporter exporter)
        {
            Exporter = exporter;
        }
    }
}
