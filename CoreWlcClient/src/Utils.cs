/*
 * Maps the running Windows version to a station type string: 5.1 and 5.2 give "XP", major 6 or
 * above with minor 0 gives "Vista", and every other version, including 5.0, gives "Win7".
 */
using System;

namespace CoreWlcClient {
    class Utils {
        public static string getOS() {
            string theOS = "Win7";
            if (System.Environment.OSVersion.Version.Major == 5) {//xp
                if (System.Environment.OSVersion.Version.Minor == 1) {
                    theOS = "XP";
                }
                else if(System.Environment.OSVersion.Version.Minor == 2){
                    theOS = "XP";
                }
            }
            else if (System.Environment.OSVersion.Version.Major >= 6) {//vista or 7
                if (System.Environment.OSVersion.Version.Minor == 0) theOS = "Vista";
                else theOS = "Win7";
            }
            return theOS;
        }
    }
}
