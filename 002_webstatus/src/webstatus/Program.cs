/*
 * Runs as a CGI program: prints an HTML header, then prints the Shift-JIS template webstatus.html
 * with each %port% replaced by the server's port.
 */
using System;
using System.IO;
using System.Text;

namespace webstatus
{
	class Program
	{
		static void Main(string[] args)
		{
			String strPort = Environment.GetEnvironmentVariable("SERVER_PORT");
			String strMethod = Environment.GetEnvironmentVariable("REQUEST_METHOD");
			string strQuery = "";

			if (strMethod == "GET") {
				strQuery = Environment.GetEnvironmentVariable("QUERY_STRING");
			}
			// A POST body comes on standard input and is URL-decoded as Shift-JIS.
			if (strMethod == "POST") {
				strQuery = Console.In.ReadToEnd();
				System.Text.Encoding enc =  System.Text.Encoding.GetEncoding("Shift-JIS");
				strQuery = System.Web.HttpUtility.UrlDecode(strQuery, enc);
			}

			Console.WriteLine("Content-Type: text/html");
			// The empty line ends the CGI headers, so the page body must follow it.
			Console.WriteLine("");

			System.IO.StreamReader sr =
				new System.IO.StreamReader("webstatus.html", System.Text.Encoding.GetEncoding("Shift_JIS" ));
			string strTemplate  = sr.ReadToEnd();
			sr.Close();

			strTemplate  = replacestr(strTemplate , strPort);
			Console.WriteLine(strTemplate);
		}

		/// <summary>
		/// Replaces every occurrence; a null port (variable unset) removes the markers.
		/// </summary>
		private static string replacestr(string str, string port){
			string strReturn = str.Replace("%port%", port);
			
			return strReturn;
		}
	}
}
