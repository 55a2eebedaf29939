using System;

namespace GrapeCity.Forguncy.ServerApi
{
    internal static class ForguncyVersion
    {
        /// <summary>
        /// 版本
        /// </summary>
        public const string VersionString = "7.0.3.0";

        public static readonly Version Version = new Version(VersionString);
        public static readonly string MainVersionString = $"v{Version.Major}";
        /// <summary>
        /// 产品名称
        /// </summary>
        public const string ProductName = "Forguncy 7";
        /// <summary>
        /// 版本号内部值
        /// </summary>
        public static readonly int LicenseVersionNumber = 7779;
        /// <summary>
        /// 中国区版本号内部值
        /// </summary>
        public static readonly int LicenseVersionNumber_CN = -7779;
        /// <summary>
        /// 产品产品编号（PID）
        /// </summary>
        public const string PID = "907";
        /// <summary>
        /// 升级
        /// </summary>
        public const string UpdateString = "";
        /// <summary>
        /// 版权
        /// </summary>
        public const string AssemblyCopyright = "Copyright © 2014-2021 GrapeCity inc.";
        /// <summary>
        /// 界面显示的版权
        /// </summary>
        public const string AssemblyCopyrightDisplay = "Copyright © 2014-2021 GrapeCity inc. All rights reserved.";
    }
}
