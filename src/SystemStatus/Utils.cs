using System;
using Microsoft.Win32;

namespace NorvoNia.SystemStatus
{
  class Utils
  {

    /// <summary>
    /// Checks if .net 4.5 is installed. Only checks for the first version of .net 4.5 (any update version considered valid)
    /// </summary>
    /// <returns></returns>
    public static bool HasNet45Installed()
    {
      // Zero when the key or value is missing, which gives false.
      int releaseKey = 0;

      using (RegistryKey baseKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v4\\Full\\"))
      {
         if (baseKey != null)
        {
          releaseKey = Convert.ToInt32(baseKey.GetValue("Release"));
        }
      }
       
       // Each threshold is a lower bound, so any higher value passes the first test; the later
       // checks never change the result.
       if (releaseKey >= 393273)// .NET Framework 4.6 RC 3
       {
         return true;
       }
       if (releaseKey >= 379893)//.NET Framework 4.5.2
       {
         return true;
       }
       if (releaseKey >= 378675)// .NET Framework 4.5.1 installed with Windows 8.1 or  Windows Server 2012 R2 
       {
         return true;
       }
       if (releaseKey >= 378389)// .NET Framework 4.5 installed with Windows 8 or Windows Server 2012
       {
         return true;
       }

       return false;
    }
  }
}
