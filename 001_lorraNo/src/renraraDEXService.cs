/*
 * Declares the shared gateway status, firmware upgrade, handshake, delivery, notification and
 * worker thread enums, plus the secure connection callback type. The file holds only these
 * definitions, with no state or call order of its own.
 */
using System.Net.NetworkInformation;
using System.ServiceProcess;
using System.Windows.Forms;
using System.Timers;
using System.Resources;
using System.Xml.Serialization;
using System.Diagnostics.Eventing;
using System.Management;
using UsbLibrary;
using System.IO.Ports;

namespace lorraNo
{
    /// <summary>
    /// Handlers receive the raising object and a SecureConnectionResults instance.
    /// </summary>
    public delegate void SecureConnectionResultsCallback(object sender, SecureConnectionResults args);
    public enum eFWUpgradeLoadTransferState
    {
        IDLE = 0,
        TRANSFERRING,
        DONE
    }

    public enum eFirmwareUpdateState
    {
        FWUPDATESTATE_INITIAL = 0,
        FWUPDATESTATE_CLEARINGHUBBUFFER,
        FWUPDATESTATE_BUFFERCLEARED,
        FWUPDATESTATE_PENDING,
        FWUPDATESTATE_TRANSFERRING,
        FWUPDATESTATE_TRANSFERRED,
        FWUPDATESTATE_WRITINGFLASH,
        FWUPDATESTATE_COMPLETEDFWUPGRADE_FAILED,
        FWUPDATESTATE_COMPLETEDFWUPGRADE_SUCCESSFUL,
        FWUPDATESTATE_COMPLETEDHUBCLEARING_FAILED,
        FWUPDATESTATE_COMPLETEDHUBCLEARING_SUCCESSFUL,
        FWUPDATESTATE_UNKNOWN
    }

    public enum eGWYCommStatus
    {
        Idle = 0,
        Receiving,
        Sending
    }

    /// <summary>
    /// OFFLINE is 0 here, but in eGWYStatus ONLINE is 0, so casting one of these enums to the other
    /// through its number swaps online and offline.
    /// </summary>
    public enum eGWYConnectionStatus
    {
        OFFLINE = 0,
        ONLINE,
        UNKNOWN
    }

    public enum eGWYStatus
    {
        ONLINE = 0,
        OFFLINE
    }

    public enum eGWYZigbeeStatus
    {
        JOIN_OFF = 0,
        JOIN_ON,
        UNKNOWN
    }

    /// <summary>
    /// Each member's value is one byte, so a cast to byte yields that byte directly; ENQ 0x05, ACK
    /// 0x06 and NAK 0x15 are the ASCII control codes of those names.
    /// </summary>
    public enum eHandShake
    {
        STX = 0x00,
        ENQ = 0x05,
        ACK = 0x06,
        NAK = 0x15,
        BUSY = 0x11
    }

    /// <summary>
    /// No explicit values are given, so they run from 0, making MSG_DELIVERY_SUCCESSFUL the
    /// default.
    /// </summary>
    public enum eMSGDeliveryStatus
    {
        MSG_DELIVERY_SUCCESSFUL,
        MSG_DELIVERY_FAILED_HUB_OFFLINE,
        MSG_DELIVERY_FAILED_EXPIRED,
        MSG_DELIVERY_FAILED_MSGACK_FAILED,
        UNKNOWN
    }

    public enum eNotifyType
    {
        DELIVERED = 0,
        DISCARDED,
        INVALID,
        UNKNOWN
    }

    public enum eThreadPoolThreadInstanceState
    {
        INITIATED = 0,
        IDLE,
        BUSY,
        DISPOSED
    }
}
