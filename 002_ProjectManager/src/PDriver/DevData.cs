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
        public string Uid;    //  编号
        public string DevDesc;   // 描述
        public string ProjDesc;  // 项目描述
        public string Company;
        public int LoginTime;   // 登录次数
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
}
