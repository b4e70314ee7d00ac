/*
 * Turns one EyeVisionValue into a localized detail sentence, with the ConverterParameter choosing
 * the template. "left" and "left_current" use the Left resource strings, and "right" and
 * "right_current" use the Right ones. Within a side, DegreeResult picks the template: the
 * MinStartLevelDegreePlus value shows MinStartLevelDegree instead, ZeroLevelDegree uses a template
 * with only the logarithm value, and any other degree shows both numbers. The "_current"
 * parameters use a separate zero-degree template and get the result-modify text prepended.
 * Templates are looked up in application resources on every conversion.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using iep_app.Utils;

namespace iep_app
{
    [ValueConversion(typeof(EyeVisionValue), typeof(string))]
    public class EyeVisionValueToDetailConverter : IValueConverter
    {
        public static EyeVisionValueToDetailConverter Instance { get; } = new EyeVisionValueToDetailConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return DependencyProperty.UnsetValue;
            }
            EyeVisionValue val = value as EyeVisionValue;
            if(val == null)
            {
                return DependencyProperty.UnsetValue;
            }
            if(parameter == null)
            {
                return DependencyProperty.UnsetValue;
            }
            string pm = parameter as string;
            if(pm == null)
            {
                return DependencyProperty.UnsetValue;
            }
            // Any parameter other than these four exact, case-sensitive strings yields UnsetValue,
            // so a misspelled ConverterParameter in XAML shows the binding fallback instead of
            // text.
            if(pm != "left" &&
                pm != "right" &&
                pm != "left_current" &&
                pm != "right_current")
            {
                return DependencyProperty.UnsetValue;
            }
            string mes = null;
            if(pm == "left" || pm == "left_current")
            {
                // When DegreeResult equals MinStartLevelDegreePlus, the sentence shows
                // MinStartLevelDegree rather than the stored degree, with LogarithmResult as {0}
                // and that degree as {1}.
                if(val.DegreeResult == EyeVisionValue.MinStartLevelDegreePlus)
                {
                    mes = string.Format((string)Application.Current.TryFindResource("ZonePage_EyeCheckZoneDetail_Left2"), val.LogarithmResult, EyeVisionValue.MinStartLevelDegree);
                }else if(val.DegreeResult == EyeVisionValue.ZeroLevelDegree)
                {
                    // Only the zero-degree case picks a different template for plain and
                    // "_current" parameters (Left3 versus Left4); the other two cases share one
                    // template per side.
                    if (pm == "left")
                    {
                        mes = string.Format((string)Application.Current.TryFindResource("ZonePage_EyeCheckZoneDetail_Left3"), val.LogarithmResult);
                    }
                    else
                    {
                        mes = string.Format((string)Application.Current.TryFindResource("ZonePage_EyeCheckZoneDetail_Left4"), val.LogarithmResult);
                    }
                }
                else
                {
                    // General case: {0} is LogarithmResult and {1} is DegreeResult exactly as
                    // stored.
                    mes = string.Format((string)Application.Current.TryFindResource("ZonePage_EyeCheckZoneDetail_Left1"), val.LogarithmResult, val.DegreeResult);
                }
            }
            else
            {
                if (val.DegreeResult == EyeVisionValue.MinStartLevelDegreePlus)
                {
                    mes = string.Format((string)Application.Current.TryFindResource("ZonePage_EyeCheckZoneDetail_Right2"), val.LogarithmResult, EyeVisionValue.MinStartLevelDegree);
                }else if (val.DegreeResult == EyeVisionValue.ZeroLevelDegree)
                {
                    if (pm == "right")
                    {
                        mes = string.Format((string)Application.Current.TryFindResource("ZonePage_EyeCheckZoneDetail_Right3"), val.LogarithmResult);
                    }
                    else
                    {
                        mes = string.Format((string)Application.Current.TryFindResource("ZonePage_EyeCheckZoneDetail_Right4"), val.LogarithmResult);
                    }
                }
                else
                {
                    mes = string.Format((string)Application.Current.TryFindResource("ZonePage_EyeCheckZoneDetail_Right1"), val.LogarithmResult, val.DegreeResult);
                }
            }
            // For "_current" parameters the result-modify text is put in front of whatever
            // sentence was built above. For example, "right_current" with an ordinary degree gives
            // the ResultModify text followed by the formatted Right1 text.
            if(pm == "left_current" || pm == "right_current")
            {
                mes = (string)Application.Current.TryFindResource("ZonePage_EyeCheckZonePage_CheckResult_ResultModify") + mes;
            }
            
            return mes;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
