/*
 * Serves a CGI request: it takes the query text from QUERY_STRING for GET or from the Shift-JIS
 * request body for POST, reads the no and mode parameters, and prints a text/html header. It then
 * fills the %port%, %no% and %mode% placeholders in webbtn.html with the server port and the
 * HTML-encoded parameters, and writes the page.
 */
using System;
using System.IO;
using System.Text;
using System.Web;
namespace webbtn
{
    class Program
    {
        /// <summary>
        /// Replaces port, then no, then mode, so placeholder text inside an earlier value is also
        /// replaced by a later step.
        /// </summary>
        static string replacestr(string str,string port,string no,string mode)
        {
            string str2 = str.Replace("%port%", port);
            str2 = str2.Replace("%no%", no);
            str2 = str2.Replace("%mode%", mode);
            return str2;
        }
        static void Main(string[] args)
        {
            //標準入力作る。
            //CGI仕様上、標準入力が小さくてよいので。
            string hostport = Environment.GetEnvironmentVariable("SERVER_PORT");
            string request_method = Environment.GetEnvironmentVariable("REQUEST_METHOD");
            // For any other method the query stays empty, so no and mode both come back null.
            string rinput="";
            if (request_method == "GET")
            {
                rinput= Environment.GetEnvironmentVariable("QUERY_STRING");
            }            
            if (request_method == "POST")
            {   //GETの文字コードはunicodeだからいいけどPostの文字コードはSJIS
                //強制変換する。
                rinput = Console.In.ReadToEnd();
                var sjisEnc = Encoding.GetEncoding("Shift-JIS");
                rinput = System.Web.HttpUtility.UrlDecode(rinput, sjisEnc);
            }
            string noNum="0";
            string mode="";
            //GETでURLを解釈してるぽ。
            Uri uri = new Uri("http://dmy.cgi?" + rinput);
            // Get returns null for a missing key, which overwrites the "0" default.
            noNum=HttpUtility.ParseQueryString(uri.Query).Get("no");
            mode = HttpUtility.ParseQueryString(uri.Query).Get("mode");
            Console.WriteLine("Content-Type: text/html");
            // The empty line ends the CGI headers.
            Console.WriteLine("");
            //htmlのファイルロード
            var streamReader = new StreamReader("webbtn.html", Encoding.GetEncoding("Shift_JIS"));
            string htmltxt = streamReader.ReadToEnd();
            streamReader.Close();
            // Port goes in as read; no and mode are HTML-encoded first.
            htmltxt = replacestr(htmltxt, hostport, HttpUtility.HtmlEncode(noNum), HttpUtility.HtmlEncode(mode));
            Console.WriteLine(htmltxt);


        }
    }
}
