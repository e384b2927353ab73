/*
 * Declares the message wrappers exchanged between the server and HMS, each holding an M_DHSP
 * object and a Tag.
 */
using EVVETIA.Wireless.BLayer.WirelessTools;
using System;
using System.Runtime.Serialization.Formatters.Binary;

namespace EVVETIA.Wireless.BLayer.ServerInterface
{
    /// <summary>
    /// Serializable lets the runtime serialize these objects, for example with BinaryFormatter.
    /// </summary>
    [Serializable]
    public class ServerToHMSMsgEx
    {
        /// <summary>
        /// Created on construction, so it is not null until something replaces it.
        /// </summary>
        public M_DHSP m_DHSPmsgObj = new M_DHSP();
        /// <summary>
        /// Starts as empty, not null.
        /// </summary>
        public string Tag = string.Empty;
        /// <summary>
        /// No initializer, so this stays null until assigned.
        /// </summary>
        public byte[] SerializedRawData;
        /// <summary>
        /// Starts false on each new instance.
        /// </summary>
        public bool bReenqueued = false;
    }

    [Serializable]
    public class HMSToServerMsgEx
    {
        /// <summary>
        /// Created on construction, as in ServerToHMSMsgEx.
        /// </summary>
        public M_DHSP m_DHSPmsgObj = new M_DHSP();
        public string Tag = string.Empty;
    }

}
