/*
 * Enumerations for the numbers a controller reports or is addressed by: the drive type from its
 * device information, its current class, and the configuration register numbers carried in a CAN
 * frame's command field. In the first three enums, 0xff marks a value that is not known.
 */
namespace GARVETOR
{
    /// <summary>
    /// 驱动器类型（设备信息中的类型数字）
    /// </summary>
    public enum ProgramType
    {
        DC = 1,
        BLDC = 2,
        STEP = 3,
        _5PHASE_ = 4,
        _UNDEFINE_ = 0xff
    }

    /// <summary>
    /// 电流类型：0 为 2.5A 直流/无刷驱动器（细分最大 32）
    /// </summary>
    public enum CurrentType
    {
        _2A5_ = 0,
        _25A_ = 1,
        _UNDEFINE_ = 0xff
    }

    public enum MosType
    {
        _UNDEFINE_ = 0xff
    }

    /// <summary>
    /// 配置寄存器编号（cw = 2 写入，cw = 1 读出）
    /// </summary>
    public enum CAN_REGISTER
    {
        CID = 0,
        MCS = 2,
        SPD = 3,
        ACC = 4,
        DEC = 5,
        CRA = 6,
        CRN = 7,
        CRH = 8,
        /// <summary>
        /// The receive tests expect one S1S2 value to hold four one-byte fields, high byte first:
        /// 0x01020304 gives s1f 1, s1r 2, s2f 3 and s2r 4.
        /// </summary>
        S1S2 = 9,
        S3S4 = 10,
        S5S6 = 11,
        SPS = 13,
        ZMD = 14,
        OSV = 15,
        SNR = 16,
        ZSD = 17,
        ZSP = 18,
        DMD = 19,
        DAR = 20,
        MSRV = 23,
        PAE = 24,
        ZAR = 26,
        SDS = 27,
        ZCR = 28,
        EMOD = 32,
        ELNS = 33,
        ESTP = 34,
        ERTY = 35,
        EDIR = 36,
        EZ = 37,
        EWR = 38,
        ERATIO = 39,
        ESDS = 40
    }
}
