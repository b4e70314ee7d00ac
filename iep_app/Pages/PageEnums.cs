/*
 * Groups the small enums the pages use for direction, result, eye side, eye-check progress, time
 * of day, network and search outcome, and list search mode; all of them except EyeCheckState are
 * internal.
 */
namespace iep_app.Pages
{
    enum EDirection
    {
        Up,
        Down,
        Left,
        Right
    }

    enum EResult
    {
        Unknown,
        Success,
        Failure
    }

    enum Eye
    {
        LeftEye,
        RightEye
    }

    /// <summary>
    /// Members run from the guide to checking and showing the right eye, then checking the left eye
    /// and showing both results, with default values 0 to 5 in that order.
    /// </summary>
    public enum EyeCheckState
    {
        Unknown,
        Guide,
        RightChecking,
        RightDisplayResult,
        LeftChecking,
        AllDisplayResult
    }

    enum SunState
    {
        Sunrise,
        Day,
        Sunset,
        Night
    }

    enum NetworkAndSearchState
    {
        Unknown,
        /// <summary>
        /// 网络正常且有搜索结果
        /// </summary>
        Normal,
        /// <summary>
        /// 网络异常
        /// </summary>
        NetworkError,
        /// <summary>
        /// 网络正常但没有搜索到
        /// </summary>
        EmptySearch
    }

    enum SearchMode
    {
        /// <summary>
        /// 初始化状态
        /// </summary>
        Initialize,
        /// <summary>
        /// 向list后面添加网页
        /// </summary>
        Add,
        /// <summary>
        /// 刷新列表
        /// </summary>
        Refresh
    }
}
