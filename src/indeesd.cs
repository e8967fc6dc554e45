/*
 * Reads the four cross-section sizes of an H-shaped part (height, flange width, web thickness,
 * flange thickness) by parsing its profile name. When the name can't be parsed, it takes them from
 * the model's report properties instead. One extension method does all of this, and its bool
 * result tells the caller which source supplied the values.
 */
using System;
using System.Globalization;
using Tekla.Structures.Model;
using Tekla.Structures.Model.UI;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Plugins;
using Tekla.Structures;
using MessageBox = System.Windows.Forms.MessageBox;

namespace WX_PKLDLL
{
    public static class indeesd
    {

        /// <summary>
        /// Outputs start at zero so they are assigned on every path; the method returns true only
        /// when the name itself was parsed.
        /// </summary>
        public static bool getHPro(this Tekla.Structures.Model.Part part, out double hh,out double bh,out double tw,out double tf)
        {
            string profileString = part.Profile.ProfileString;
            hh = 0;
            bh = 0;
            tw = 0;
            tf = 0;
            try
            {
                // "HI"/"HK" names give height, web thickness and flange thickness first:
                // "HI400-10-16*200" yields hh 400, tw 10, tf 16, bh 200.
                if (profileString.StartsWith("HI") || profileString.StartsWith("HK"))
                {
                    profileString = profileString.Substring(2);
                    string[] strings = profileString.Split('-');
                    // The invariant culture makes a dot the decimal separator whatever the
                    // machine's locale.
                    hh = Double.Parse(strings[0], CultureInfo.InvariantCulture);
                    tw = Double.Parse(strings[1], CultureInfo.InvariantCulture);
                    strings = strings[2].Split('*');
                    tf = Double.Parse(strings[0], CultureInfo.InvariantCulture);
                    bh = Double.Parse(strings[1], CultureInfo.InvariantCulture);
                }
                else if (profileString.StartsWith("HN") || profileString.StartsWith("HM") || profileString.StartsWith("HW") || profileString.StartsWith("HB") || profileString.StartsWith("BH"))
                {
                    // These prefixes list height*width*web*flange: "HN300*150*6.5*9" yields hh
                    // 300, bh 150, tw 6.5, tf 9.
                    profileString = profileString.Substring(2);
                    string[] strings = profileString.Split('*');
                    hh = Double.Parse(strings[0], CultureInfo.InvariantCulture);
                    bh = Double.Parse(strings[1], CultureInfo.InvariantCulture);
                    tw = Double.Parse(strings[2], CultureInfo.InvariantCulture);
                    tf = Double.Parse(strings[3], CultureInfo.InvariantCulture);
                }
                // A name with none of the listed prefixes is not parsed: the report values below
                // answer for it.
                else
                    throw new FormatException(part.Profile.ProfileString);
                return true;
            }
            catch
            {
                // Any parse error, missing segment or unlisted name lands here, and the model's
                // report values replace whatever was parsed.
                part.GetReportProperty("HEIGHT", ref hh);
                part.GetReportProperty("WIDTH", ref bh);
                part.GetReportProperty("PROFILE.WEB_THICKNESS", ref tw);
                part.GetReportProperty("PROFILE.FLANGE_THICKNESS", ref tf);
                return false;
            }
        }
    }
}
