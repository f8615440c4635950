using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using Zaltavex.GarviTra.Log;

namespace Zaltavex.GarviTra.Images
{
    /// <summary>
    /// Loads images embedded in an assembly.
    /// </summary>
    public static class ImageHelper
    {
        /// <summary>
        /// Loads an icon embedded in the calling assembly.
        /// </summary>
        /// <param name="resourceName">Full name of the manifest resource</param>
        /// <returns>The icon, null when the resource is missing or unreadable</returns>
        public static Icon GetIconFromResources(string resourceName)
        {
            // Taken before the try, directly in this method, so it names the caller's assembly;
            // calling through another helper would change which assembly is searched.
            Assembly assembly = Assembly.GetCallingAssembly();
            try
            {
                using (Stream stream = assembly.GetManifestResourceStream(resourceName))
                {
                    // Resource names are case-sensitive and include the default namespace; a wrong
                    // name ends here, not in the catch.
                    if (stream == null)
                    {
                        Logger.Write(LogLevel.Error, string.Format("Icon resource {0} not found", resourceName));
                        return null;
                    }
                    return new Icon(stream);
                }
            }
            catch (Exception ex)
            {
                Logger.WriteEx(string.Format("Unable to load icon resource {0}", resourceName), ex);
                return null;
            }
        }
    }
}
