/*
 * Holds plain data types with no behavior. An instrument pairs a type, identified only by product
 * id, with a serial number. A connected device carries the same two values under InstType, and a
 * session points at its instrument.
 */
namespace Brimerel.MIP.Platform.Domain
{
    public class InstrumentType
    {
        public short ProductId { get; set; }
    }

    public class Instrument
    {
        public InstrumentType InstrumentType { get; set; }
        public string SerialNumber { get; set; }
    }

    public class ConnectedInstrument
    {
        public InstrumentType InstType { get; set; }
        public string SerialNumber { get; set; }
    }

    public class Session
    {
        public Instrument Instrument { get; set; }
    }

    public class ImportItem
    {
        public bool IsLegacy { get; set; }
        public string FilePath { get; set; }
    }

    public enum ImportFileType
    {
        Local,
        MobileCloud,
    }
}
