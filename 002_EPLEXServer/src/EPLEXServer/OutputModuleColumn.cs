/*
 * One output column: which value it holds and its Position in the record.
 */
using Eplex = EVVETIA.Eplex.PCMU.BLayer;


namespace EPLEXServer
{

    internal class OutputModuleColumn
    {
        public Eplex.OutputModuleTypes OutputModuleType;
        public bool Used;
        public int Position;
    }
}
