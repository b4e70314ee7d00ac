/*
 * A single public enum of vision results: Result_Min, Result_1 through Result_23, then
 * Result_Unknown, with default numeric values 0 to 24 in that order.
 */
namespace iep_app.Utils
{
    public enum EyeVisionResult
    {
        Result_Min,
        Result_1,
        Result_2,
        Result_3,
        Result_4,
        Result_5,
        Result_6,
        Result_7,
        Result_8,
        Result_9,
        Result_10,
        Result_11,
        Result_12,
        Result_13,
        Result_14,
        Result_15,
        Result_16,
        Result_17,
        Result_18,
        Result_19,
        Result_20,
        Result_21,
        Result_22,
        Result_23,
        Result_Unknown
    }
}
