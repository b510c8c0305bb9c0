/*
 * Builds the JSON text of outgoing frames and acks from a process-wide source name and random ids.
 * All state is static, so every caller shares the same name and random generator.
 */
namespace syvelin.Eden
{
    using System;

    public class EdenLogicProtocol
    {
        #region Variables

        private static string m_srcName = "";

        /// <summary>
        /// Added to every random id; no code in this class changes it from 0.
        /// </summary>
        private static int m_rnd_add = 0;

        /// <summary>
        /// Seeded from the current clock ticks, so ids differ between runs.
        /// </summary>
        private static Random m_rnd = new Random((int)DateTime.Now.Ticks);

        #endregion

        #region Properties

        public static string name { get { return m_srcName; } set { m_srcName = value; } }

        #endregion

        /// <summary>
        /// Random.Next is never negative, so ids are non-negative while the offset stays 0.
        /// </summary>
        public static int GetRandomID()
        {
            return m_rnd.Next() + m_rnd_add;
        }

        public static void BuildMessage(string strCmdName, string jsonArgs, out int fid, out int mid, out string frame)
        {
            fid = EdenLogicProtocol.GetRandomID();
            mid = EdenLogicProtocol.GetRandomID();
            // fid and mid are written as quoted strings, and jsonArgs is inserted verbatim, so it
            // must already be valid JSON.
            frame = "{\"src\":\"" + m_srcName + "\",\"fid\":\"" + fid.ToString() + "\",\"msg\":{\"mid\":\"" + mid.ToString() + "\",\"cmd\":\"" + strCmdName + "\",\"args\":" + jsonArgs + "}}";
        }

        public static void BuildMessageReturn(string strCmdName, string jsonArgs, int mid, out int fid, out string frame)
        {
            // Reuses the caller's mid so the receiver can pair this reply with its original
            // command; only the fid is new.
            fid = EdenLogicProtocol.GetRandomID();
            frame = "{\"src\":\"" + m_srcName + "\",\"fid\":\"" + fid.ToString() + "\",\"msg\":{\"mid\":\"" + mid.ToString() + "\",\"cmd\":\"" + strCmdName + "\",\"args\":" + jsonArgs + "}}";
        }

        public static string BuildMessageAck(int fid)
        {
            // An ack carries no "msg" node, which is how the parser tells it apart from a command.
            return "{\"src\":\"" + m_srcName + "\",\"fid\":\"" + fid.ToString() + "\"}";
        }
    }
}
