/*
 * Fixed feature switches for this build: no dictionary switching, the languages paragraph is not
 * hidden, no switch button labels, not a bundle, and audio present.
 */
using System;

namespace RenraFen
{
    public class Traits
    {

        public static Boolean SwitchDicts()
        {
            return false;
        }

        public static Boolean HideLanguagesParagraph()
        {
            return false;
        }

        public static String FirstSwithBtnLabel
        {
            get { return null; }
        }

        public static String SecondSwithBtnLabel
        {
            get { return null; }
        }

        public static Boolean IsBundle()
        {
            return false;
        }

        public static Boolean HasAudio()
        {
            return true;
        }

    }
}
