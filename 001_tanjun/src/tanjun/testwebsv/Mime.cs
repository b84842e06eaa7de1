/*
 * Maps an extension such as ".txt" to a MIME type through System.Web.MimeMapping.
 */
namespace testwebsv
{
    public class Mime
    {
        public static string GetMimeType(string ext)
        {
            return System.Web.MimeMapping.GetMimeMapping("file" + ext);
        }
    }
}
