/*
 * Loads a bitmap embedded as a manifest resource in this assembly, returning null instead of
 * throwing when loading fails.
 */
using System.Drawing;
using System.IO;
using System.Reflection;

namespace PRILATO.Common.Utils
{
    class ResourceHelper
    {
        //从静态流中获取图像
        public static Bitmap TryGetImage(string path)
        {
            try
            {
                var classtype = MethodBase.GetCurrentMethod().DeclaringType;
                var CurrentAssembly = Assembly.GetExecutingAssembly();
                // The path must be the full manifest resource name, or the stream is null.
                Stream imgs = CurrentAssembly.GetManifestResourceStream(path);

                var image = new Bitmap(Image.FromStream(imgs));
                
                return image;
            }
            catch { }

            // Any failure, such as a missing resource, ends here with null.
            return null;
        }
    }
}
