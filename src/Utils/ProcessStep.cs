namespace CalveMex.Utils
{
    /// <summary>
    /// The steps of an upgrade run, in the order of the flow.
    /// </summary>
    public enum ProcessStep
    {
        STEP_INIT,
        STEP_WAKEUP,
        STEP_WAIT_WAKEUP,
        STEP_WAIT_STATUS_READY,
        STEP_READVER,
        STEP_WAIT_READVER,
        STEP_READSUBEDITIONVER,
        STEP_CHECKFILE,
        STEP_START,
        STEP_SENDING,
        STEP_UPGRADE,
        STEP_REBOOT,
        STEP_CONFIRM,
        STEP_RDY,
        STEP_OVER,
        STEP_ERROR
    }
}
