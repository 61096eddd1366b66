/*
 * Enumerations that choose the GPIO chip, the bus interface, the pin group layout and the pin
 * width used by the DIO control code. Every member has an explicit integer value.
 */
namespace DIOControl
{
    #region eDevice
    /// <summary>
    /// Chip families; clDIO.DIO_Open branches on these values to pick an SMBus, SIO or EC probe.
    /// </summary>
    public enum eDevice
    {
        F75111 = 0,
        F75113 = 1,
        TCA6408A = 2,
        IT8528E = 3,
        F81866D = 4,
        F81966D = 5,
        F71869ED = 6
    }
    #endregion

    #region eInterface
    public enum eInterface
    {
        LPC = 0x00,
        EC = 0x01,
        SMbus = 0x02
    }
    #endregion

    #region eModule
    /// <summary>
    /// Each member names a chip and the GPIO groups wired to the I/O pins; clDIO's Mode, Data and
    /// Status methods dispatch on it. Values are not ordered by chip, so members of one chip are
    /// spread across the list.
    /// </summary>
    public enum eModule
    {
        //F75113
        F75113x32 = 0,

        //F81866D
        F81866Dx16 = 1,

        //F75111
        F75111x16_GP2 = 2,
        F75111x16_GP1 = 3,

        //TCA6408A
        TCA6408Ax8 = 4,

        //F75111
        F75111x8_GP2 = 5,
        F75111x8_GP1 = 6,
        F75111x8_GP1_Isolation = 7,

        //IT8528E
        IT8528Ex8 = 8,

        //F81866D
        F81866Dx8_GP8 = 9,
        F81866Dx8_GP5 = 10,

        //F81966D
        F81966x8 = 11,

        //F71869ED
        F71869EDx8 = 12,

        //F81866D
        F81866Dx16_GP5GP8 = 13,
        F81866Dx16_GP8GP7_Isolation = 14,

        //F81966D
        F81966x8_GP8 = 15,
        F81966Dx16_GP8GP7_Isolation = 16,
        F81966Dx32_GP8GP7_GP6GP5GP0_Isolation = 17,

        //F75111
        F75111x16_GP1GP2GP3 = 18,
        F81966Dx16_GP5GP6GP0 = 19
    }
    #endregion

    #region ePinNumber
    /// <summary>
    /// Pin count per module as 8, 16 or 32 bits.
    /// </summary>
    public enum ePinNumber
    {
        Pin8bits = 0,
        Pin16bits = 1,
        Pin32bits = 2
    }
    #endregion
}
