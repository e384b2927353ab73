namespace EVVETIA.Wireless.BLayer.WirelessTools
{
    public enum AuditEvents5700 : int
    {
        //5700/5900 audit events
        BATTERY_CONNECTED = 0,          /*!< EVENT Battery power is connected to controller
                                                recorded the first time controller is powered 
                                                after batteries are inserted. 
<P><B>Event Parameters:</B> None <P>*/

        KEY_OVERRIDE_DETECTED = 1,      /*!< EVENT Mechanical key override detected
<P><B>Event Parameters:</B> None <P>*/

        HARD_RESET = 2,                 /*!< EVENT The lock package was hard-reset, either 
                                                via the USB port or an external hardware 
                                                reset switch.
<P><B>Event Parameters:</B> None <P>*/

        FAILED_ATTEMPT_PENALTY = 3,     /*!< EVENT User attempt was denied due to lockout 
                                                "out-of-schedule" or "failed key penalty" state
<P><B>Event Parameters:</B> None <P>*/

        DEADBOLT_PROJECTED = 4,         /*!< EVENT Dead bolt was projected
<P><B>Event Parameters:</B> None <P>*/

        DEADBOLT_REMOVED = 5,           /*!< EVENT Deadbolt was removed
<P><B>Event Parameters:</B> None <P>*/

        LOW_VOLTAGE_SHUTDOWN = 6,       /*!< EVENT Controller is being powered-down due to 
                                                low-voltage. This event is recorded after the
                                                processor has determined it is time to power-down
                                                the lock controller due to low batteries.
<P><B>Event Parameters:</B> None<P>*/

        START_LOW_BATTERY_WARNING = 7,  /*!< EVENT Low battery warning has started. 
                                                The lock controller is simply beeping
                                                to warn it is time to replace the batteries.
<P><B>Event Parameters:</B> None <P>*/

        CLOCK_POWER_FAILURE = 8,        /*!< EVENT A clock power failure has occurred.
                                                The lock controller is processing clock
                                                data that is invalid or cannot be trusted.
<P><B>Event Parameters:</B> None <P>*/

        PROX_DEVICE_ERROR = 9,          /*!< EVENT A prox hardware device error has been detected. 
                                                Either the prox chip is physically missing, or it is 
                                                responding with invalid data. Check wiring for correctness 
                                                between chip and Control board.
<P><B>Event Parameters:</B> None <P>*/

        AUTOMATIC_PASSAGE_MODE_START = 10, /*!< EVENT Automatic scheduled passage mode has begun.
<P><B>Event Parameters:</B> None <P>*/

        AUTOMATIC_PASSAGE_MODE_END = 11,   /*!< EVENT Automatic scheduled passage  has ended.
<P><B>Event Parameters:</B> None <P>*/

        ENABLE_REMOTE_UNLOCK = 12,      /*!< EVENT A hotel has enabled lock to accept 
                                                remote cell phone and internet unlock commands.
<P><B>Event Parameters:</B> None <P>*/

        DISABLE_REMOTE_UNLOCK = 13,     /*!< EVENT The hotel is no longer allowing lock to accept 
                                                cell phone or internet unlock commands.
<P><B>Event Parameters:</B> None <P>*/

        PRIVACY_ENABLED = 14,           /*!< EVENT Privacy function acitivated by inside
                                                privacy knob or lever.
<P><B>Event Parameters:</B> None <P>*/

        PRIVACY_DISABLED = 15,          /*!< EVENT Privacy function is being canceled by
                                                same knob or lever activated to set it.
<P><B>Event Parameters:</B> None <P>*/

        REMOTE_UNLOCK = 16,             /*!< EVENT A credential was presented to start a more
                                                than normal amount of openings due to the nature
                                                of remote over the cell network credentials. The
                                                user may have waited a long time before presenting
                                                the credential that was transmitted in advance.
<P><B>Event Parameters:</B> None <P>*/

        CLOCK_DEVICE_ERROR = 17,        /*!< EVENT The lock controller has detected an 
                                                improperly installed or broken clock device.
<P><B>Event Parameters:</B> None <P>*/

        INVALID_PIN = 18,               /*!< EVENT A PIN Code was presented that is invalid
                                                for this lock
<P><B>Event Parameters:</B> None <P>*/

        INVALID_CARD = 19,              /*!< EVENT A credential was presented that is invalid
                                                for this lock
<P><B>Event Parameters:</B> None <P>*/

        DST_START = 20,                 /*!< EVENT Daylight savings time has started
<P><B>Event Parameters:</B> None <P>*/

        DST_END = 21,                   /*!< EVENT Daylight savings time has ended
<P><B>Event Parameters:</B> None <P>*/

        HOLIDAY_START = 22,             /*!< EVENT Holiday schedule has begun.
                                                The Holiday table is now active and is
                                                overriding the first level of each users
                                                schedule - unless they are a holiday user
                                                that is.
<P><B>Event Parameters:</B> None <P>*/

        HOLIDAY_END = 23,               /*!< EVENT Holiday schedule has ended.
                                                Normal user schedules are now active.
<P><B>Event Parameters:</B> None <P>*/

        TIMED_PASSAGE_MODE_END = 24,    /*!< EVENT The time the user had requested the
                                                lock to be in passage mode has passed
<P><B>Event Parameters:</B> None <P>*/

        OPEN_PIN_ONLY = 25,             /*!< EVENT Door was opened with a PIN code alone
<P><B>Event Parameters:</B> None <P>*/

        OPEN_PROX_ONLY = 26,            /*!< EVENT The door was opened with a proximity
                                                credential alone.
<P><B>Event Parameters:</B> None <P>*/

        OPEN_PIN_AND_PROX = 27,         /*!< EVENT The door was opened with a proximity
                                                credential followed by a PIN code both in
                                                one single sequence.
<P><B>Event Parameters:</B>NONE <P>*/

        LOCKED_BY_USER = 28,            /*!< EVENT Dead bolt was locked by turning inside
                                                knob or lever.
<P><B>Event Parameters:</B> None <P>*/

        ACCESS_OUT_OF_SCHEDULE  = 29,   /*!< EVENT A user attempted to open the door outside
                                                of the set schedule.
<P><B>Event Parameters:</B>NONE <P>*/

        START_MANUAL_PROGRAMMING_MODE = 30, /*!< EVENT The lock controller has entered the
                                                manual programming mode of operation.
<P><B>Event Parameters:</B> None <P>*/

        END_MANUAL_PROGRAMMING_MODE = 31, /*!< EVENT A hotel ended front door manual
                                                programming mode via the back of the lock,
                                                caused by the timer, or by a separate mobile
                                                credential.
<P><B>Event Parameters:</B> None <P>*/

        START_COMMUNICATIONS = 32,      /*!< EVENT External device (mobile USB device) has
                                                started communications with this lock.
<P><B>Event Parameters:</B> None <P>*/

        END_COMMUNICATIONS = 33,        /*!< EVENT The device or mobile credential that was
                                                communicating with this lock has ended the
                                                session. This could be a specified ending
                                                condition or a timeout condition.
<P><B>Event Parameters:</B> None <P>*/

        AUDIT_DOWNLOAD = 34,           /*!< EVENT Audit download has completed successfully
                                                by an external device (USB mobile device)
<P><B>Event Parameters:</B> None <P>*/

        SET_DATE = 35,                  /*!< EVENT A hotel set the date via an external
                                                device or via a mobile credential.
<P><B>Event Parameters:</B> None <P>*/

        SET_TIME = 36,                  /*!< EVENT A hotel set the time via an external
                                                device or via a mobile credential.
<P><B>Event Parameters:</B> None <P>*/

        ENABLE_ACCESS_USER = 37,        /*!< EVENT An access user has been enabled by an authorized
                                                user
<P><B>Event Parameters:</B> None <P>*/

        DISABLE_ACCESS_USER = 38,       /*!< EVENT An access user has been disabled by an authorized
                                                user
<P><B>Event Parameters:</B> None <P>*/

        ENABLE_MUNIT_USER = 39,         /*!< EVENT A management unit user has been enabled by an authorized
                                                user
<P><B>Event Parameters:</B> None <P>*/

        DISABLE_MUNIT_USER = 40,        /*!< EVENT A management unit user has been disabled by an authorized
                                                user
<P><B>Event Parameters:</B> None <P>*/

        ENABLE_SERVICE_USER = 41,       /*!< EVENT A service user was enabled by the lock
<P><B>Event Parameters:</B> None <P>*/

        DISABLE_SERVICE_USER = 42,      /*!< EVENT A service user was disabled by the lock
<P><B>Event Parameters:</B> None <P>*/

        ENABLE_GUEST = 43,              /*!< EVENT A guest user was enabled by a hotel employee
<P><B>Event Parameters:</B> None <P>*/

        DISABLE_GUEST = 44,             /*!< EVENT A guest user was disabled by a hotel employee
<P><B>Event Parameters:</B> None <P>*/

        ENABLE_ALL_USERS = 45,          /*!< EVENT All valid canned and support users are enabled by
                                                single function command
<P><B>Event Parameters:</B> None <P>*/

        DISABLE_ALL_USERS = 46,         /*!< EVENT All valid canned and support users are disabled by
                                                single function command
<P><B>Event Parameters:</B> None <P>*/

        DELETE_ALL_USERS = 47,          /*!< EVENT Deletes all valid canned and support users by
                                                single function command
<P><B>Event Parameters:</B> None <P>*/

        ENABLE_MANUAL_PASSAGE_MODE = 48,/*!< EVENT Manual passage mode enabled. An employee
                                                command or attempt to change to passage mode
                                                via the knob while latch is projected with
                                                out an additional credential
<P><B>Event Parameters:</B> None <P>*/

        DISABLE_PASSAGE_MODE = 49,      /*!< EVENT Manual passage mode disabled. An employee
                                                command or attempt to use the knob(s) results
                                                in this event.
<P><B>Event Parameters:</B> None <P>*/

        ENABLE_LOCKOUT_MODE = 50,       /*!< EVENT A hotel employee or authorized access user
                                                has enabled lockout mode.
<P><B>Event Parameters:</B> None <P>*/

        DISABLE_LOCKOUT_MODE = 51,      /*!< EVENT A hotel employee or authorized access user
                                                has disabled lockout mode.
<P><B>Event Parameters:</B> None <P>*/

        SET_UNLOCK_TIME = 52,           /*!< EVENT A hotel employee has set the unlock time.
                                                This is the amount of time the lock is remaining
                                                unlocked after a valid guest credential is
                                                presented.
<P><B>Event Parameters:</B> None <P>*/

        SET_TAMPER_LIMIT = 53,          /*!< EVENT A hotel employee has set the tamper limit.
                                                This customized value controls the frequency
                                                of invalid key attempts before the lock goes
                                                into a lockout mode with a timed release.
<P><B>Event Parameters:</B> None <P>*/

        SET_TAMPER_PENALTY = 54,        /*!< EVENT A hotel employee has set the tamper limit.
                                                This customized value controls the frequency of
                                                invalid key attempts before the lock goes into a
                                                lockout mode with a timed release.
<P><B>Event Parameters:</B> None <P>*/

        RESET_DEFAULTS = 55,            /*!< EVENT A hotel employee has restored the default values
                                                on a lock.
<P><B>Event Parameters:</B> None <P>*/

        MANUAL_DIAGNOSTIC =56,          /*!< EVENT A lock has been placed into production test mode. This
                                                event is used at the factory only.
<P><B>Event Parameters:</B> None <P>*/

        SET_BUZZER_VOLUME =57,          /*!< EVENT A hotel manager or end user has changed the buzzer
                                                volume on a lock.
<P><B>Event Parameters:</B> None <P>*/

        SET_PASSAGE_MODE_DURATION =58,  /*!< EVENT A hotel manager or end user has changed the duration
                                                in minutes the lock will be in passage mode when commanded
                                                via credentials or company employee.
<P><B>Event Parameters:</B> None <P>*/

        MASTER_COMBO_CHANGE =59,        /*!< EVENT A hotel manager or end user has changed the master PIN
                                                combination on a lock.
<P><B>Event Parameters:</B> None <P>*/

        ENABLE_MANAGER = 60,            /*!< EVENT A hotel manager has enabled a manager user on a lock.
<P><B>Event Parameters:</B> None <P>*/

        DISABLE_MANAGER = 61,           /*!< EVENT A hotel manager has disabled a manager user on a lock.
<P><B>Event Parameters:</B> None <P>*/
        
        THUMBTURN_PRESENT = 62,         /*!< EVENT Thumbturn is inserted. <P>*/

        THUMBTURN_NOT_PRESENT = 63,     /*!< EVENT Thumbturn is not inserted <P>*/

        LOCK_FUNCTION_BHMA_ENTRY_LOCK = 64,  /*!< EVENT Lock function is set to BHMA Entry lock <P>*/

        LOCK_FUNCTION_BHMA_FRONT_DOOR_LOCK = 65,  /*!< EVENT Lock function is set to BHMA Front door lock <P>*/

        LOCK_FUNCTION_BHMA_APARTMENT_CORRIDOR_LOCK = 66,  /*!< EVENT Lock function is set to BHMA Apt corridor lock <P>*/

        LOCK_FUNCTION_BHMA_PRIVACY_LOCK = 67,  /*!< EVENT Lock function is set to BHMA Privacy lock <P>*/

        BOOTLOADER_ENTRY = 68,         /*!< EVENT Bootloader was entered via S2 for a period of 30 seconds <P>*/

        PRIVILEDGED_USER_PASSAGE_MODE = 69, /*!< EVENT Manual programming user used virtual latch to start passage mode <P>*/

        LATCH_HOLDBACK_WITH_KEY_OVERRIDE = 70, /*!< EVENT Latch holdback during key override <P>*/

        LATCH_HOLDBACK_END_WITH_KEY_OVERRIDE = 71, /*!< EVENT Latch holdback mechanical override ended  <P>*/

        SWINGBOLT_MOVEMENT_WITH_KEY_OVERRIDE = 72, /*!< EVENT Swingbolt movement and drive spindle movement and detection <P>*/

        LATCH_HOLDBACK_ENGAGED_DISENGAGED_TIMEOUT = 73, /*!< EVENT Latch holdback trigginered but motor movement times out with missed edge <P>*/

        LATCH_HOLDBACK_ENGAGED = 74,  /*!< EVENT Latch holdback requested and achieved tripped state  <P>*/

        LATCH_HOLDBACK_DISENGAGED = 75,  /*!< EVENT Latch holdback requested and achieved reset state <P>*/

        SWINGBOLT_ENGAGE_RETRACT_TIMEOUT = 76, /*!< EVENT SWingbolt engaged may have timed out due to obstruction <P> */

        SWINGBOLT_ENGAGE_RETRACT = 77, /*!< EVENT SWingbolt engaged and then retracted on knob rotation <P> */

        LATCH_HOLDBACK_ENABLED = 78,  /*!< EVENT Latch holdback enabled by user <P>*/

        LATCH_HOLDBACK_DISABLED = 79,  /*!< EVENT Latch holdback disabled by user <P>*/

        LOCK_FUNCTION_BHMA_LATCH_HOLDBACK = 80,  /*!< EVENT Lock function is set to BHMA LATCH_HOLDBACK lock <P>*/

        LOCK_FUNCTION_BHMA_SWINGBOLT = 81,  /*!< EVENT Lock function is set to BHMA Swingbolt lock <P>*/

//5700 7900 Wireless audit events
        WI_ZAC_ENTERED = 82,            /*!< EVENT A hotel employee entered a Zigbee address code from the
                                                lock package.
<P><B>Event Parameters:</B> None <P>*/

        WI_ZAC_ACCEPTED = 83,           /*!< EVENT The Zigbee address code entered by the hotel employee
                                                was recognized as valid and the system will send network
                                                commands to the lock.
<P><B>Event Parameters:</B> None <P>*/

        WI_ZAC_REJECTED = 84,           /*!< EVENT A NACK was sent to the device requesting network commands
                                                gave the wrong ZAC.
<P><B>Event Parameters:</B> None <P>*/

        WI_PAGE_LOCK = 85,              /*!<EVENT A hotel employee paged the lock to locate it within an establishment.
<P><B>Event Parameters:</B> None <P>*/

        WI_EMERGENCY_LOCKDOWN = 86,     /*!< EVENT A hotel employee sent a network command to place the lock into
                                                emergency lockdown mode.
<P><B>Event Parameters:</B> None <P>*/

        WI_EMERGENCY_PASSAGE = 87,      /*!< EVENT A hotel employee sent a network command to place the lock into
                                                emergency passage mode.
<P><B>Event Parameters:</B> None <P>*/

        WI_CANCEL_EMERGENCY = 88,       /*!< EVENT A hotel employee sent a Zigbee network command to restore the
                                                lock to it's normal user schedule.
<P><B>Event Parameters:</B> None <P>*/

        WI_INDIVIDUAL_PASSAGE = 89,     /*!< EVENT A hotel employee sent a network command to place this lock into
                                                individual lockdown mode for a specified amount of time.
<P><B>Event Parameters:</B> None <P>*/

        WI_INDIVIDUAL_LOCKDOWN = 90,    /*!< EVENT A hotel employee sent a network command to place this locks into
                                                individual lockdown mode for a specified amount of time.
<P><B>Event Parameters:</B> None <P>*/

        WI_CANCEL_INDIVIDDUAL = 91,     /*!< EVENT A hotel employee sent a network command to restore this lock to it's
                                                normal user schedule.
<P><B>Event Parameters:</B> None <P>*/

        WI_RF_BOARD_DETECTED = 92,      /*!< EVENT This lock has successfully powered-up the wireless communications module
                                                and has been able to communicate with it.
<P><B>Event Parameters:</B> None <P>*/

        WI_RF_BOARD_NOT_DETECTED = 93,  /*!< EVENT This lock is unable to detect the wireless communications module it
                                                requires to send wireless network commands and data over the air.
<P><B>Event Parameters:</B> None <P>*/

        WI_CONNECTED_TO_NETWORK = 94,   /*!< EVENT A communications module on this device has gained access to the wireless
                                                network and is able to communicate. However, if manual programming mode is
                                                required, the controller may need to target this module for network
                                                communications.
<P><B>Event Parameters:</B> None <P>*/

        WI_ROGRAMMING = 95,             /*!< EVENT A hotel employee has performed at least one manual programming operation
                                                while the wireless module was responding to wireless network commands.
<P><B>Event Parameters:</B> None <P>*/

        WI_REPROGRAMMING = 96,          /*!< EVENT A hotel employee has forcibly downloaded a new firmware image to the
                                                wireless module causing it to be reprogrammed remotely.
<P><B>Event Parameters:</B> None <P>*/

        WI_DIAGNOSTICS = 97,            /*!< EVENT A hotel employee ran wireless network diagnostics against the wireless
                                                communications module.
<P><B>Event Parameters:</B> None <P>*/

        WI_REMOTE_UNLOCK = 98,          /*!< EVENT A hotel employee triggered a remote unlock operation against the wireless
                                                communications module which memorized it and passed it to the control board.
<P><B>Event Parameters:</B> None <P>*/

        WI_CLOCK_UPDATED = 99,          /*!< EVENT A hotel employee updated the network clock on this wireless module and
                                                it is being passed to the lock software.
<P><B>Event Parameters:</B> None <P>*/

        WI_STATUS = 100,                /*!< EVENT A request was received to report the status of this lock and the
                                                wireless module responded with it. If the event did not get returned in a
                                                proper format, a WI_COMM_ERROR may have been logged instead.
<P><B>Event Parameters:</B> None <P>*/

        WI_AUDIT = 101,                 /*!< EVENT The server has retrieved the audit trail from this lock successfully.
<P><B>Event Parameters:</B> None <P>*/

        WI_REMOTE_COMMAND_FAILED = 102, /*!< EVENT A remote network command against this device has failed and may
                                                need to be retried by the hotel employee in a timely fashion.
<P><B>Event Parameters:</B> None <P>*/

        WI_KEYPAD_EMERGENCY_CANCEL = 103,/*!< EVENT A hotel employee pressed the emergency cancel button on the wireless
                                                remote control.
<P><B>Event Parameters:</B> None <P>*/

        WI_KEYPAD_EMERGENCY_LOCKDOWN = 104,/*!< EVENT A hotel employee pressed the emergency lockdown button on the wireless
                                                remote control.
<P><B>Event Parameters:</B> None <P>*/

        WI_KEYPAD_EMERGENCY_PASSAGE = 105,/*!< EVENT A hotel employee pressed the emergency passage button on the wireless
                                                remote control.
<P><B>Event Parameters:</B> None <P>*/


        WI_WIRELESS_PROGRAMMING_DONE =106,/*!< EVENT A hotel employee downloaded a wireless image to the lock controller
                                                successfully. This could include firmware, memory images AX1602 protocol
                                                images, or other data.
<P><B>Event Parameters:</B> None <P>*/

        WI_WIRELESS_PROGRAMMING_FAILED = 107,/*!< EVENT A hotel employee attempted to download a wireless image to the lock controller and
                                                the download procedure failed at some point after the process started.
<P><B>Event Parameters:</B> None <P>*/

        AUDIT_USER_HAS_NO_PROX        = 108,/*!< EVENT The user has only PIN credential, gets added in lock controller*/

        AUDIT_WIRELESS_EMERGENCY_NOT_SUPPORTED = 109, /*!< EVENT A hotel employee attempted to use emergency commands on NON-Wireless Lock.
                                                            <P><B>Event Parameters:</B> None <P>*/

        AUDIT_WIRELESS_TEMP_CARD_CANCELED      = 171,
        AUDIT_WIRELESS_TEMP_CARD_CANCEL_FAIL   = 172,

        FILE_OPEN_FAIL                = 111, /*File open fail.  data is error. FILE_VALUE1 filename, FILE_VALUE2 Systemerror (problem with RTOS or full RAM on board)*/
        FILE_CLOSE_FAIL               = 112, /*File close fail*/
        FILE_HEADER_WRITE_FAIL        = 113, /*File header write fail*/
        FILE_RECORD_WRITE_FAIL        = 114, /*File record write fail*/
        FILE_ADD_USER_FAIL            = 115, /*File Add User fail*/
        FILE_DELETE_USER_FAIL         = 116, /*File Delete User fail*/
        OTA_UNKNOWN_COMMAND           = 117, /*Unknown OTA Command was sent by client*/

        INVALID_LRC                   = 118, /*Invalid LRC received*/

        OPENED_FROM_INSIDE            = 120,
        PASSAGE_ENABLED_BY_THUMBTURN  = 121,
        PASSAGE_DISABLED_BY_THUMBTURN = 122,
        ENABLE_RESIDENT_LOCKOUT_MODE  = 123,
        DISABLE_RESIDENT_LOCKOUT_MODE = 124,
        AUDIT_DOOR_AJAR               = 125,
        AUDIT_DOOR_FORCED             = 126,
        AUDIT_DOOR_SECURE             = 127,

        WI_WIRELESS_SEQ_NUMBER_UPDT   = 173,

        AUDIT_ACCESS_BLOCKED_BY_LOCKDOWN  = 175, /*!< EVENT User attempt was denied, because LockdownMode is set */         

        /* Event code enumarations end for 5700/79-- */

        Unknown = 119,  /*Unknown Audit code*/
    }
}
