/*
 * Provides the add-in icon bitmap, loading Resources\logo.png from the assembly's folder, or from
 * the app base directory when that folder is unknown. It caches the result, and falls back to a
 * plain coloured square when the file is absent.
 */
using System;
using System.Drawing;
using System.IO;
using Xarial.XCad.UI;

namespace SyviRa.SwAddIn
{
    // El icono primero intenta Resources\logo.png junto a la DLL; si no existe
    // usa un placeholder azul.
    public static class AddInIcons
    {
        private static Bitmap _logo;

        public static Bitmap Logo
        {
            get
            {
                // After the first call the same Bitmap instance is returned every time, so callers
                // must not dispose it.
                if (_logo != null) return _logo;

                string png = Path.Combine(
                    Path.GetDirectoryName(typeof(AddInIcons).Assembly.Location) ?? AppContext.BaseDirectory,
                    "Resources", "logo.png");

                _logo = File.Exists(png) ? new Bitmap(png) : MakePlaceholder();
                return _logo;
            }
        }

        /// <summary>
        /// Builds a 24×24 bitmap filled with one solid blue.
        /// </summary>
        private static Bitmap MakePlaceholder()
        {
            const int size = 24;
            Bitmap bmp = new(size, size);
            using Graphics g = Graphics.FromImage(bmp);
            g.Clear(Color.FromArgb(0x00, 0x60, 0xC0));
            return bmp;
        }
    }
}
