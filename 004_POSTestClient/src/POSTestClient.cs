using System.Net.Sockets;
using System.Xml.Serialization;
using System.Security;

namespace POSTestClient
{
    /// <summary>
    /// Selects whether the terminal link is over TCP/IP or a serial line.
    /// </summary>
    enum ComType
    {
        IP,
        RS232
    }

    enum IntegrationType
    {
        PSAM,
        FOS5
    }

    enum CardRequestTypes
    {
        Payment,
        Refund,
        BalanceQuery,
        Cancellation,
        Authorisation,
        SuppAuthorisation,
        CaptureAuthorisation,
        CancelAuthorisation,
        ScanBarcodePurchase,
        ScanBarcodeRefund,
        ScanBarcodeAuthorisation,
        /// <summary>
        /// Abort is listed with the card requests. New members belong before it only if nothing
        /// stores these values as numbers.
        /// </summary>
        Abort,
    }

    enum ServiceRequestTypes
    {
        Login,
        Logoff,
        Reconciliation,
        Diagnosis,
        SignatureOnOff,
        OfflineOnOff,
        AdminMenu,
        GetPreviousResult
    }

    enum DeviceRequestTypes
    {
        /// <summary>
        /// GetMenu is pinned to 0, so its numeric value stays fixed if members are added.
        /// </summary>
        GetMenu = 0
    }

    /// <summary>
    /// DISCONNECTED, the default value of this enum, is the state before any connection is made.
    /// </summary>
    enum TerminalState
    {
        DISCONNECTED,
        CONNECTED,
        OPEN,
        OPEN_NP
    }

    enum MerchantInitiative
    {
        Pin,
        Online,
        Offline,
        ForcedPin,
        ForcedSignature,
        ForcedOffline,
        Default
    }

    enum ConfirmationAnswer
    {
        Y,
        N
    }
}
