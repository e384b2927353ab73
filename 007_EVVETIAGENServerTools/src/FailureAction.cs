/*
 * Holds one recovery step: a RecoverAction type taken from four explicitly numbered values and a
 * delay, which neither class interprets or validates.
 */
namespace EVVETIA.GEN.Server.Tools
{
    public enum RecoverAction
    {
        None = 0,
        Restart = 1,
        Reboot = 2,
        RunCommand = 3
    }

    public class FailureAction
    {
        private RecoverAction type;
        private int delay;

        public int Delay
        {
            get { return delay; }
            set { delay = value; }
        }
        public RecoverAction Type
        {
            get { return type; }
            set { type = value; }
        }

        public FailureAction()
        { }

        public FailureAction(RecoverAction actionType, int actionDelay)
        {
            type = actionType;
            delay = actionDelay;
        }
    }
}
