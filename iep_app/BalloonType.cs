namespace iep_app
{
    /// <summary>
    /// 提示气泡的类型
    /// </summary>
    public enum BalloonType
    {
        /// <summary>
        /// 开眼计时器启动，护眼宝开始工作提示
        /// </summary>
        Start,
        /// <summary>
        /// 开眼计时器意外关闭，护眼宝未开始工作提示
        /// </summary>
        End,
        /// <summary>
        /// 开眼计时器启动，护眼宝正常工作提示
        /// </summary>
        Running,
        /// <summary>
        /// 护眼宝终止工作提示
        /// </summary>
        Ended,
        /// <summary>
        /// Members are numbered by position. Adding one before DistanceWarn or DarkWarn shifts
        /// their numeric values.
        /// </summary>
        Busy,
        /// <summary>
        /// 警告用眼距离过近
        /// </summary>
#pragma warning disable CS1591 // 缺少对公共可见类型或成员的 XML 注释
        DistanceWarn,
#pragma warning restore CS1591 // 缺少对公共可见类型或成员的 XML 注释
        /// <summary>
        /// 警告环境光太暗
        /// </summary>
        DarkWarn,
        /// <summary>
        /// 带开启按钮的提示，护眼未开启时显示
        /// </summary>
        StartButton,
        /// <summary>
        /// 带关闭按钮的提示，护眼开启时显示
        /// </summary>
        StopButton
    }
}
