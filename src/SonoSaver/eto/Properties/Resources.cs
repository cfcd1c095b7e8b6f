using System.IO;
using System.Reflection;

namespace SonoSaver.eto.Properties
{
    /// <summary>
    /// Resources of the application, embedded in the assembly. Logo.png is a blank placeholder image.
    /// </summary>
    public static class Resources
    {
        public static byte[] Logo
        {
            get
            {
                // Each read opens the embedded resource again and returns a new array, so callers
                // can change the bytes freely.
                using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("SonoSaver.eto.Properties.Logo.png"))
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    stream.CopyTo(memoryStream);
                    return memoryStream.ToArray();
                }
            }
        }
    }
}
