/*
 * Turns an eye-chart result into the texts and glyph size a screen shows, and turns a decimal
 * acuity text back into that result. The result-taking constructor fills every field from one
 * switch. After that the value never changes, because each field is set only in a constructor and
 * the public members are getters. GetEyeVisionResultFromDecimal is the inverse of the decimal
 * column. For Result_1 to Result_23, passing new EyeVisionValue(r).DecimalResult to it returns r
 * again. An empty value's DecimalResult is "", which maps back to Result_Unknown.
 */
namespace iep_app.Utils
{
    /// <summary>
    /// Maps an eye-chart line (Result_1 to Result_23) to its decimal acuity, 5-point log value,
    /// degree text and E glyph size.
    /// </summary>
    public class EyeVisionValue
    {
        /// <summary>
        /// The line this value was built from. It is the only field IsEmpty looks at, so it alone
        /// decides emptiness.
        /// </summary>
        private EyeVisionResult _result;

        /// <summary>
        /// Kept as text exactly as shown, such as "0.012". The reverse lookup matches these strings
        /// exactly, so both switches must be edited together.
        /// </summary>
        private string _decimal_result;

        private string _logarithm_result;

        /// <summary>
        /// Text rather than a number, because lines up to Result_10 carry the non-numeric "600+".
        /// </summary>
        private string _degree_result;

        /// <summary>
        /// Falls steadily from 330 at Result_1 to 3 at Result_23, so a higher line always gets a
        /// smaller glyph.
        /// </summary>
        private int _E_size;

        /// <summary>
        /// Result_11 (decimal 0.1, log 4.0) is the lowest line that maps to a plain "600" degree;
        /// every line below it reports "600+".
        /// </summary>
        public static EyeVisionResult MinStartLevel { get { return EyeVisionResult.Result_11; } }
        public static string MinStartLevelDegree { get { return "600"; } }
        public static string MinStartLevelDegreePlus { get { return "600+"; } }

        /// <summary>
        /// Used by Result_21 to Result_23. Every line at or above decimal 1.0 reports the same "0"
        /// degree.
        /// </summary>
        public static string ZeroLevelDegree { get { return "0"; } }

        public EyeVisionResult Result { get { return _result; } }
        public string DecimalResult { get { return _decimal_result; } }
        public string LogarithmResult { get { return _logarithm_result; } }
        public string DegreeResult { get { return _degree_result; } }

        /// <summary>
        /// Zero for an empty or unmatched value, so a caller can see that nothing was filled in.
        /// </summary>
        public int ESize { get { return _E_size; } }

        /// <summary>
        /// 生成空的视力值
        /// </summary>
        public EyeVisionValue()
        {
            // _E_size keeps its default of 0, so an empty value has ESize 0 just like one built
            // from an unmatched result.
            _result = EyeVisionResult.Result_Unknown;
            // Empty strings, not null, so callers can read or bind these texts without a null
            // check.
            _decimal_result = string.Empty;
            _logarithm_result = string.Empty;
            _degree_result = string.Empty;
        }

        /// <summary>
        /// 根据视力检测结果生成对应得视力值
        /// </summary>
        public EyeVisionValue(EyeVisionResult result)
        {
            // The passed result is stored before the switch, so an undefined enum value is still
            // kept as Result even though nothing else gets filled in.
            _result = result;
            _decimal_result = string.Empty;
            _logarithm_result = string.Empty;
            _degree_result = string.Empty;
            _E_size = 0;

            // Each log step of 0.1 is one chart line; for example Result_21 is decimal 1.0, log
            // 5.0 and degree "0".
            switch (result)
            {
                // Cases 1 to 10 all share the "600+" degree. Only the decimal text, the log text
                // and the E size separate them.
                case EyeVisionResult.Result_1:
                    _decimal_result = "0.01";
                    _logarithm_result = "3.0";
                    _degree_result = MinStartLevelDegreePlus;
                    _E_size = 330;
                    break;
                case EyeVisionResult.Result_2:
                    _decimal_result = "0.012";
                    _logarithm_result = "3.1";
                    _degree_result = MinStartLevelDegreePlus;
                    _E_size = 325;
                    break;
                case EyeVisionResult.Result_3:
                    _decimal_result = "0.015";
                    _logarithm_result = "3.2";
                    _degree_result = MinStartLevelDegreePlus;
                    _E_size = 230;
                    break;
                case EyeVisionResult.Result_4:
                    _decimal_result = "0.02";
                    _logarithm_result = "3.3";
                    _degree_result = MinStartLevelDegreePlus;
                    _E_size = 185;
                    break;
                case EyeVisionResult.Result_5:
                    _decimal_result = "0.025";
                    _logarithm_result = "3.4";
                    _degree_result = MinStartLevelDegreePlus;
                    _E_size = 150;
                    break;
                case EyeVisionResult.Result_6:
                    _decimal_result = "0.03";
                    _logarithm_result = "3.5";
                    _degree_result = MinStartLevelDegreePlus;
                    _E_size = 115;
                    break;
                case EyeVisionResult.Result_7:
                    _decimal_result = "0.04";
                    _logarithm_result = "3.6";
                    _degree_result = MinStartLevelDegreePlus;
                    _E_size = 95;
                    break;
                case EyeVisionResult.Result_8:
                    _decimal_result = "0.05";
                    _logarithm_result = "3.7";
                    _degree_result = MinStartLevelDegreePlus;
                    _E_size = 75;
                    break;
                case EyeVisionResult.Result_9:
                    _decimal_result = "0.06";
                    _logarithm_result = "3.8";
                    _degree_result = MinStartLevelDegreePlus;
                    _E_size = 60;
                    break;
                case EyeVisionResult.Result_10:
                    _decimal_result = "0.08";
                    _logarithm_result = "3.9";
                    _degree_result = MinStartLevelDegreePlus;
                    _E_size = 50;
                    break;
                case EyeVisionResult.Result_11:
                    _decimal_result = "0.1";
                    _logarithm_result = "4.0";
                    _degree_result = MinStartLevelDegree;
                    _E_size = 40;
                    break;
                // From here the degree drops by 50 per line, 550 at Result_12 down to 200 at
                // Result_19. Result_20 then drops by 100, to "100".
                case EyeVisionResult.Result_12:
                    _decimal_result = "0.12";
                    _logarithm_result = "4.1";
                    _degree_result = "550";
                    _E_size = 30;
                    break;
                case EyeVisionResult.Result_13:
                    _decimal_result = "0.15";
                    _logarithm_result = "4.2";
                    _degree_result = "500";
                    _E_size = 25;
                    break;
                case EyeVisionResult.Result_14:
                    _decimal_result = "0.2";
                    _logarithm_result = "4.3";
                    _degree_result = "450";
                    _E_size = 20;
                    break;
                case EyeVisionResult.Result_15:
                    _decimal_result = "0.25";
                    _logarithm_result = "4.4";
                    _degree_result = "400";
                    _E_size = 15;
                    break;
                case EyeVisionResult.Result_16:
                    _decimal_result = "0.3";
                    _logarithm_result = "4.5";
                    _degree_result = "350";
                    _E_size = 10;
                    break;
                case EyeVisionResult.Result_17:
                    _decimal_result = "0.4";
                    _logarithm_result = "4.6";
                    _degree_result = "300";
                    _E_size = 9;
                    break;
                case EyeVisionResult.Result_18:
                    _decimal_result = "0.5";
                    _logarithm_result = "4.7";
                    _degree_result = "250";
                    _E_size = 8;
                    break;
                case EyeVisionResult.Result_19:
                    _decimal_result = "0.6";
                    _logarithm_result = "4.8";
                    _degree_result = "200";
                    _E_size = 7;
                    break;
                case EyeVisionResult.Result_20:
                    _decimal_result = "0.8";
                    _logarithm_result = "4.9";
                    _degree_result = "100";
                    _E_size = 6;
                    break;
                // Decimal 1.0 corresponds to log 5.0, and degree "0" holds for this line and the
                // two above it.
                case EyeVisionResult.Result_21:
                    _decimal_result = "1.0";
                    _logarithm_result = "5.0";
                    _degree_result = ZeroLevelDegree;
                    _E_size = 5;
                    break;
                case EyeVisionResult.Result_22:
                    _decimal_result = "1.2";
                    _logarithm_result = "5.1";
                    _degree_result = ZeroLevelDegree;
                    _E_size = 4;
                    break;
                case EyeVisionResult.Result_23:
                    _decimal_result = "1.5";
                    _logarithm_result = "5.2";
                    _degree_result = ZeroLevelDegree;
                    _E_size = 3;
                    break;
                // Unmatched results keep empty strings and ESize 0, but Result still holds the
                // passed value, so IsEmpty is true only for Result_Unknown.
                default:
                    break;
            }
        }

        /// <summary>
        /// True only for the parameterless constructor or an explicit Result_Unknown. A value built
        /// from an unmatched enum is not empty, yet its texts are blank.
        /// </summary>
        public bool IsEmpty()
        {
            return _result == EyeVisionResult.Result_Unknown;
        }

        /// <summary>
        /// Exact string match on the same decimal texts the constructor produces; "1" or "0.10"
        /// maps to Result_Unknown.
        /// </summary>
        public static EyeVisionResult GetEyeVisionResultFromDecimal(string result)
        {
            // Starts as Result_Unknown so any text without a matching case, including null, falls
            // through and returns it. A switch on a null string picks no case.
            EyeVisionResult ret = EyeVisionResult.Result_Unknown;
            switch(result)
            {
                case "0.01":
                    ret = EyeVisionResult.Result_1;
                    break;
                case "0.012":
                    ret = EyeVisionResult.Result_2;
                    break;
                case "0.015":
                    ret = EyeVisionResult.Result_3;
                    break;
                case "0.02":
                    ret = EyeVisionResult.Result_4;
                    break;
                case "0.025":
                    ret = EyeVisionResult.Result_5;
                    break;
                case "0.03":
                    ret = EyeVisionResult.Result_6;
                    break;
                case "0.04":
                    ret = EyeVisionResult.Result_7;
                    break;
                case "0.05":
                    ret = EyeVisionResult.Result_8;
                    break;
                case "0.06":
                    ret = EyeVisionResult.Result_9;
                    break;
                case "0.08":
                    ret = EyeVisionResult.Result_10;
                    break;
                // Must be "0.1" exactly. Trailing zeros or other formats such as "0.10" do not
                // match, because this is a string comparison, not a numeric one.
                case "0.1":
                    ret = EyeVisionResult.Result_11;
                    break;
                case "0.12":
                    ret = EyeVisionResult.Result_12;
                    break;
                case "0.15":
                    ret = EyeVisionResult.Result_13;
                    break;
                case "0.2":
                    ret = EyeVisionResult.Result_14;
                    break;
                case "0.25":
                    ret = EyeVisionResult.Result_15;
                    break;
                case "0.3":
                    ret = EyeVisionResult.Result_16;
                    break;
                case "0.4":
                    ret = EyeVisionResult.Result_17;
                    break;
                case "0.5":
                    ret = EyeVisionResult.Result_18;
                    break;
                case "0.6":
                    ret = EyeVisionResult.Result_19;
                    break;
                case "0.8":
                    ret = EyeVisionResult.Result_20;
                    break;
                // Here the trailing zero is required: "1.0" matches, but "1" does not, which
                // mirrors the constructor's text for Result_21.
                case "1.0":
                    ret = EyeVisionResult.Result_21;
                    break;
                case "1.2":
                    ret = EyeVisionResult.Result_22;
                    break;
                case "1.5":
                    ret = EyeVisionResult.Result_23;
                    break;
            }

            // Result_Unknown can be passed straight to the constructor, which yields a value whose
            // IsEmpty is true.
            return ret;
        }
    }
}
