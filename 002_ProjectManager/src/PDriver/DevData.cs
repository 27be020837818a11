namespace ProjectManager.PDriver
{
    /// <summary>
    /// device info
    /// </summary>
    public struct DeviceInfo
    {
        /// <summary>
        /// Because this is a struct, each assignment copies all six fields, and changes to a copy
        /// never reach the original.
        /// </summary>
        public string DeviceUid;    //  编号
        public string DeviceDesc;   // 描述
        public string ProjectDesc;  // 项目描述
        public string CompanyDesc;
        public int nAliveTime;   // 登录时间 (unix seconds)
        public string LoginIP;    // 登录IP
    }

    /// <summary>
    /// engineer
    /// </summary>
    public struct EngineerInfo
    {
        public string Name;
        public string Desc;
    }

    /// <summary>
    /// engineerDevLink
    /// </summary>
    public struct EngineerDevLinkInfo
    {
        public string Uid;
        public string DevOwn;
    }

    /// <summary>
    /// One firmware (IAP) frame sent to the device; byte 2 carries its sequence number.
    /// </summary>
    public struct IAPDatas
    {
        public byte[] nData;
    }
}
