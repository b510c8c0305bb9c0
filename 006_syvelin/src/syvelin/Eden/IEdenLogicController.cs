
namespace syvelin.Eden
{
    /**
     * One per device.
     * ONLY ONE.
     */
    public interface IEdenLogicController
    {
        int framesCount
        {
            get;
        }

        void AddParameter(uint paramterID);
        void RemoveParameter(uint paramterID);

        /// <summary>
        /// Creates the parameter if missing; the same reference can hold several callbacks, called
        /// in the order they were added.
        /// </summary>
        void AddReference(uint paramterID, uint referenceID, IEdenLogicCommandsCallback callbacks);
        void RemoveReference(uint paramterID, uint referenceID);

        void ClearAllParameters();
        void ClearAllMessages();

        /**
         * Send the constructed JSON command to the board.
         * The message (id) must be registered first !!!
         */
        void SendMessage(uint id, string strCmdName, string jsonArgs, bool bWantsReturn, string tag, int msExpiringFrameTime = 0);


        /// <summary>
        /// Pulls cached values from each registered callback; sends nothing to the device.
        /// </summary>
        void Read();


        /// <summary>
        /// Sends "timer_getall"; the results come back asynchronously through the command
        /// callbacks.
        /// </summary>
        void ReadTimers(uint paramterID);
        void ReadGeneral();
    }
}
