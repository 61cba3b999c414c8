using System;

namespace GARVETOR
{
    /// <summary>
    /// 事件参数
    /// </summary>
    class GarvetorEventArgs : EventArgs
    {
        //打开串口异常
        public const int ERR_OPEN_SERIAL_PORT = 0x01;
        //关闭串口异常
        public const int ERR_CLOSE_SERIAL_PORT = 0x02;

        //命令错误
        public const int ERR_CMD_WRONG = 0x03;
        //应答超时
        public const int ERR_NO_RESPONSE = 0x04;
        //EEPROM异常
        public const int ERR_FLASH_ERROR = 0x05;

        //错误编号
        private int errNo;
        //命令字符串
        private string cmdString;
        //应答字符串
        private byte[] responseData;
    }
}
