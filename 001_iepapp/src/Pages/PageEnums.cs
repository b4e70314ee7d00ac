namespace iep_app.Pages
{
    enum EDirection
    {
        Up,
        Down,
        Left,
        Right
    }

    /// <summary>
    /// Unknown is zero, so an unset result reads as neither success nor failure.
    /// </summary>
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
    /// A new check defaults to Unknown, before Guide.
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
}
