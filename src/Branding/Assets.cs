using System;
using System.Drawing;
using System.IO;

namespace connect_kiosk.Branding
{
    /// <summary>
    /// Images shipped inside the program. logo.png is a blank placeholder until the PRINOVIO
    /// logo artwork is dropped in under the same name.
    /// </summary>
    internal static class Assets
    {
        private static readonly Lazy<Image> LogoImage = new Lazy<Image>(() => Load("connect_kiosk.Branding.logo.png"));

        /// <summary>The logo for the navy tiles, or null when it can't be loaded.</summary>
        public static Image Logo
        {
            get { return LogoImage.Value; }
        }

        private static Image Load(string name)
        {
            try
            {
                using (Stream stream = typeof(Assets).Assembly.GetManifestResourceStream(name))
                {
                    if (stream == null)
                        return null;
                    // Copied off the stream, since GDI+ needs it for as long as the image lives.
                    using (Image original = Image.FromStream(stream))
                        return new Bitmap(original);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
