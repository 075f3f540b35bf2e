namespace Agilent.CommonBaseband.HWControl
{
    /// <summary>	
    /// </summary>
    public enum BaudRate : int
    {
        /// <summary>
        /// 	10 Mbps Baud rate
        /// </summary>
        Baud10M = 0,

        /// <summary>
        /// 	20 Mbps Baud rate
        /// </summary>
        Baud20M = 1,

        /// <summary>
        /// 	50 Mbps Baud rate
        /// </summary>
        Baud50M = 2,

        /// <summary>
        /// 	25 Mbps Baud rate
        /// </summary>
        Baud25M = 3,

        /// <summary>
        /// 	33.3 Mbps Baud rate
        /// </summary>
        Baud33_3M = 4,

        /// <summary>
        /// 	9.09 Mbps Baud rate
        /// </summary>
        Baud09_09M = 5,

        /// <summary>
        /// 	16.6 Mbps Baud rate
        /// </summary>
        Baud16_6M = 6,

        /// <summary>
        /// 	14.3 Mbps Baud rate
        /// </summary>
        Baud14_3M = 7,

        /// <summary>
        /// 	12.5 Mbps Baud rate
        /// </summary>
        Baud12_5M = 8,

        /// <summary>
        /// 	11.1 Mbps Baud rate
        /// </summary>
        Baud11_1M = 9,
        /// <summary>
        /// Numeric codes do not follow rate order across the enum: Baud50M is 2 and Baud25M is 3.
        /// Never rank speeds by comparing members. default(BaudRate) is Baud10M.
        /// </summary>
        Baud08_33M = 10,
        Baud07_7M = 11,
        Baud07_14M = 12,
        Baud06_66M = 13,
        Baud06_25M = 14
    }
}
