/*
 * A CGI program that reads no, mode and prestatusstr from the request and edits a tab-separated
 * table in tbl.txt keyed by no. It saves the table only if it changed, then fills the placeholders
 * of the webtbl.html template, so the page shows the table as just built.
 */
using System;
using System.IO;
using System.Web;
using System.Text;

namespace webtbl
{
    class Program
    {

        /// <summary>
        /// Placeholders are replaced one after another, so a value that itself holds a later token,
        /// such as a no of "%mode%", has that token filled too.
        /// </summary>
        static string replacestr(string str, string no, string mode, string prestatusstr, string statusstr)
        {
            string ret;

            ret = str.Replace("%no%", no);
            ret = ret.Replace("%mode%", mode);
            ret = ret.Replace("%prestatusstr%", prestatusstr);
            ret = ret.Replace("%statusstr%", statusstr);
            return ret;
        }


        static void Main(string[] args)
        {
            string method;

            method = System.Environment.GetEnvironmentVariable("REQUEST_METHOD");
            string query = "";
            // Any method other than GET or POST leaves the query empty, so all three parameters
            // come back null.
            if (method == "GET")
            {
                query = System.Environment.GetEnvironmentVariable("QUERY_STRING");
            }
            if (method == "POST")
            {
                query = System.Console.In.ReadToEnd();
                Encoding enc = Encoding.GetEncoding("Shift-JIS");
                // A POST body is URL-decoded here as Shift-JIS before ParseQueryString decodes it
                // again.
                query = HttpUtility.UrlDecode(query, enc);
            }

            string no = "0";
            string mode = "";
            string prestatusstr = "";
            // The dummy host only gives Uri a valid address so that its Query part can be parsed.
            Uri myUri = new Uri("http://dmy.cgi?" + query);
            no = HttpUtility.ParseQueryString(myUri.Query).Get("no");
            mode = HttpUtility.ParseQueryString(myUri.Query).Get("mode");
            prestatusstr = HttpUtility.ParseQueryString(myUri.Query).Get("prestatusstr");


            // The header and its blank line must come before any body output.
            Console.WriteLine("Content-Type: text/html");
            Console.WriteLine("");

            string orgTbl = ""; 
            if (File.Exists("tbl.txt"))
            {
                StreamReader sr = new StreamReader("tbl.txt");
                orgTbl = sr.ReadToEnd();
                sr.Close();
            }

            DateTime dt = DateTime.Now;
            // Each row is timestamp, no and mode split by tabs; a line without exactly three
            // fields, such as the empty piece after a final newline, is left out of the rewritten
            // table.
            string[] lines = orgTbl.Split('\n');
            string newTbl = "";
            int find = 0;
            for(var i=0;i<lines.Length;i++){
                string[] mem = lines[i].Split('\t');
                if(mem.Length == 3){
                    if(mem[1] == no){
                        find = 1;
                        if(mode == "R"){
                            newTbl = newTbl + mem[0] + "\t"+no+"\t"+ mode + "\n";
                        }
                        else if(mode == "Q"){
                            // QR only reaches the page, since the stored row is copied unchanged.
                            mode = "QR";
                            newTbl = newTbl + lines[i] + "\n";
                        }
                        else if (mode == "C"){
                            // delete
                        }
                    }
                    else {
                        newTbl = newTbl + lines[i] + "\n";
                    }
                }
            }

            // no match, register
            if(find == 0 && mode == "R"){
                    // The local time is zero-padded, so March 5 at 9:07:02 becomes 03/05 09:07:02
                    // after the four-digit year.
                    newTbl = newTbl + String.Format("{0:0000}", dt.Year) + "/"
                                    + String.Format("{0:00}", dt.Month) + "/"
                                    + String.Format("{0:00}", dt.Day) + " "
                                    + String.Format("{0:00}", dt.Hour) + ":"
                                    + String.Format("{0:00}", dt.Minute) + ":"
                                    + String.Format("{0:00}", dt.Second) + "\t"
                                    + no + "\t"
                                    + mode + "\n";
            }

            if(orgTbl != newTbl){
                StreamWriter outFile = new StreamWriter("tbl.txt");
                outFile.Write(newTbl);
                outFile.Close();
            }

            // The table is escaped for a JavaScript string literal, while the other values are
            // HTML-encoded.
            string newTblDisp = HttpUtility.JavaScriptStringEncode(newTbl);
            StreamReader inFile = new StreamReader("webtbl.html",Encoding.GetEncoding("Shift_JIS"));
            string dispStr = inFile.ReadToEnd();
            inFile.Close();

            dispStr = replacestr(dispStr,HttpUtility.HtmlEncode(no),HttpUtility.HtmlEncode(mode),HttpUtility.HtmlEncode(prestatusstr),newTblDisp);
            Console.WriteLine(dispStr);
        }
    }
}
