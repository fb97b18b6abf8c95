/*
 * Detects the running Windows version and caches it in static fields that the static getters read.
 * The constructor builds a map from each EnumOSVersion value to a localized display name, then
 * calls SetOSVersionFields, which classifies Environment.OSVersion and looks the name up in that
 * map. Because the cached values are static, an instance must be created before
 * GetOSVersionString, GetOSMajorMinorNumbers or IsThisOSTerminal return real data. Until then they
 * give null, 0 and 0, and true for UNKNOWN.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Localization.Resources;

namespace GarteTro
{
    class OSVersionUtilities
    {
        /// <summary>
        /// Different versions of Windows
        /// </summary>
        public enum EnumOSVersion { UNKNOWN, OTHER, WINXP, WIN_VISTA, WIN_7, WIN_8, WIN_8_1, WIN_10, WIN_11};

        /// <summary>
        /// Holds one entry per enum value, with OTHER and UNKNOWN sharing the unknown name, so the
        /// lookup at the end of SetOSVersionFields always finds its key.
        /// </summary>
        Dictionary<EnumOSVersion, string> mMapOSVersionAndNames;

        /// <summary>
        /// Static and shared by all instances; each new instance overwrites them.
        /// </summary>
        static EnumOSVersion mOSVersionEnum;
        static string mOSVersionString;
        static int mOSVersionMajorNumber;
        static int mOSVersionMinorNumber;

        /// <summary>
        /// Constructor This makes sure the OS version fields are set
        /// </summary>
        public OSVersionUtilities()
        {
            mMapOSVersionAndNames = new Dictionary<EnumOSVersion, string>();
            mMapOSVersionAndNames.Add(EnumOSVersion.OTHER, Strings.AboutVersionOSNameUnknown);
            mMapOSVersionAndNames.Add(EnumOSVersion.UNKNOWN, Strings.AboutVersionOSNameUnknown);
            mMapOSVersionAndNames.Add(EnumOSVersion.WIN_7, Strings.AboutVersionOSNameWindows7);
            mMapOSVersionAndNames.Add(EnumOSVersion.WIN_8, Strings.AboutVersionOSNameWindows8);
            mMapOSVersionAndNames.Add(EnumOSVersion.WIN_8_1, Strings.AboutVersionOSNameWindows8_1);
            mMapOSVersionAndNames.Add(EnumOSVersion.WIN_10, Strings.AboutVersionOSNameWindows10);
            mMapOSVersionAndNames.Add(EnumOSVersion.WIN_11, Strings.AboutVersionOSNameWindows11);
            mMapOSVersionAndNames.Add(EnumOSVersion.WIN_VISTA, Strings.AboutVersionOSNameWindowsVista);
            mMapOSVersionAndNames.Add(EnumOSVersion.WINXP, Strings.AboutVersionOSNameWindowsXP);

            // Must come after the map is filled. Being virtual, a derived override runs here,
            // before the derived constructor's body.
            SetOSVersionFields();
        }

        /// <summary>
        /// This method sets the OS major minor version numbers and the OS version enum.
        /// </summary>
        protected virtual void SetOSVersionFields()
        {
            // On any other platform, the numbers and enum keep their previous values (UNKNOWN at
            // first), and the string becomes the unknown name.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                Version v = Environment.OSVersion.Version;
                mOSVersionMajorNumber = v.Major;
                mOSVersionMinorNumber = v.Minor;

                // Only 5.1 counts as XP; 5.0 and 5.2 fall through to OTHER.
                if ((v.Major == 5) && (v.Minor == 1))
                {
                    mOSVersionEnum = EnumOSVersion.WINXP;
                }

                else if (v.Major == 6)
                {
                    // For example, 6.1 gives WIN_7 and 6.4 gives OTHER.
                    switch (v.Minor)
                    {
                        case 0:
                            mOSVersionEnum = EnumOSVersion.WIN_VISTA;
                            break;
                        case 1:
                            mOSVersionEnum = EnumOSVersion.WIN_7;
                            break;
                        case 2:
                            mOSVersionEnum = EnumOSVersion.WIN_8;
                            break;
                        case 3:
                            mOSVersionEnum = EnumOSVersion.WIN_8_1;
                            break;
                        default:
                            mOSVersionEnum = EnumOSVersion.OTHER;
                            break;
                    }

                }
                else if (v.Major >= 10)
                {
                    // Windows 11 shipped with build 22000
                    mOSVersionEnum = v.Build >= 22000 ? EnumOSVersion.WIN_11 : EnumOSVersion.WIN_10;
                }
                else
                {
                    // Covers majors 7 to 9, majors below 5, and 5.x other than 5.1.
                    mOSVersionEnum = EnumOSVersion.OTHER;
                }
            }
            mOSVersionString = mMapOSVersionAndNames[mOSVersionEnum];
        }

        /// <summary>
        /// This method returns the current OS version as a string.
        /// e.g. Windows 7, Windows 10
        /// </summary>
        /// <returns></returns>
        public static string GetOSVersionString()
        {
            return mOSVersionString;
        }

        /// <summary>
        /// This method returns the Windows major and minor number.
        /// </summary>
        /// <param name="osMajorNum"></param>
        /// <param name="osMinorNum"></param>
        public static void GetOSMajorMinorNumbers(
                        out int osMajorNum, out int osMinorNum)
        {
            // These are the raw Major and Minor values, so WIN_10 and WIN_11 can report the same
            // numbers; only Build separates them.
            osMajorNum = mOSVersionMajorNumber;
            osMinorNum = mOSVersionMinorNumber;
        }

        /// <summary>
        /// This method returns true this OS supports terminal mode.
        /// </summary>
        /// <returns></returns>
        public static bool IsThisOSTerminal()
        {
            bool isThisOSTerminal = false;
            // Depends on the enum's declaration order: UNKNOWN, OTHER, WINXP and WIN_VISTA return
            // true, so an unrecognized version counts as terminal, and reordering the enum changes
            // the result.
            if (mOSVersionEnum <= OSVersionUtilities.EnumOSVersion.WIN_VISTA)
            {
                isThisOSTerminal = true;
            }
            else
            {
                isThisOSTerminal = false;
            }
            return isThisOSTerminal;
        }


    }
}
