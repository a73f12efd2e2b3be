/*
 * Opens a URL through the shell so the system's default handler opens it. Any failure, such as
 * having no handler, is ignored.
 */
using System.Diagnostics;

namespace DaltaDor
{
    /// <summary>
    /// 用默认浏览器打开链接
    /// </summary>
    public static class LinkHelperBase
    {
        public static void OpenLink(string url)
        {
            try
            {
                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            }
            catch
            {
            }
        }
    }
}
