/*
 * Fault codes for SOAP calls that register, unregister, ping and query hub servers, hubs and
 * devices, with NoError as zero.
 */
namespace EVVETIA.Wireless.BLayer.WirelessTools
{
	public enum eSoapFaults
	{
		NoError = 0,
		NoAuthentification,
		PingFailed,
		HubServerAlreadyExists,
		HubServerNotRegistered,
		RegisterHubServerFailed,
		UnRegisterHubServerFailed,
		HubAlreadyExists,
		HubNotRegistered,
		RegisterHubFailed,
		UnRegisterHubFailed,
		DeviceIDAlreadyExists,
		DeviceNameAlreadyExists,
		DeviceNotRegistered,
		RegisterDeviceFailed,
		UnRegisterDeviceFailed,
		GetRegisteredDevicesForHubFailed,
		GetRegisteredDevicesForHubServerFailed,
		SetDeviceEventNotificationFailed,
		NoSubscriberAvailableEvents,
		ParameterNotInitialized,
		SiteNotRegistered,
		BuildingNotRegistered,
		FloorNotRegistered,
		UpdateFirmwareStatusFailed,
		LoadDeviceTableFailed,
		/// <summary>
		/// The faults above run from 1 to 25, and the internal errors start at 101, so
		/// InternalDatabaseError is 102.
		/// </summary>
		InternalConnectionError=101,
		InternalDatabaseError
	}
}
